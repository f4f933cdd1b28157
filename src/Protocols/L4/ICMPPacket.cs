using System;

namespace LayerView.Protocols.L4
{
  /** 
   * The ICMP packet is described as follows:-
   *    0       7       15       23     31    39
   *   +-------+-------+---------+------+------+-
   *   |  Type |  Code |      Checksum         |  .. Type specific packets.
   *   +-------+-------+---------+-------------+
   */
  public class ICMPPacket : Layer4Packet
  {
    #region Constructor

    /// <summary>
    /// The factory is the only way to reach the parsing constructor.
    /// </summary>
    public static ICMPPacket ParseICMPPacket(ref byte[] packet, uint nPos, uint nLen)
    {
      return new ICMPPacket(ref packet, nPos, nLen);
    }
    
    public ICMPPacket()
    {
    }

    /// <summary>Constructor the ICMP packet from the binary data.</summary>
    /// <remarks>Private as this constructor should only be used via the static parse method.</remarks>
    ICMPPacket(ref byte[] packet, uint nPos, uint nLen) : base(ref packet, nPos, nLen)
    {
    }


    #endregion

    #region Base Implementation

    public override string Name { get { return "ICMP"; } }

    public override byte IPv4ProtocolNumber { get { return 1; } }
    /// <summary>
    /// The 8 bytes of fields (type, code, checksum, id, seq), in bytes as GetData and
    /// GetDataStartPos add it to byte positions.
    /// </summary>
    public override uint HeaderLength { get { return 8; } }
    public override int GetSrcPort() { return -1; }
    public override int GetDstPort() { return -1; }

    public override LayerView.PacketDataField[] GetAllDataFields()
    {
      return new PacketDataField[]{ 
				new PacketDataField( "type", "Type", PacketDataField.DATATYPE_NUMBER), 
				new PacketDataField( "code", "Code", PacketDataField.DATATYPE_NUMBER), 
        new PacketDataField( "cksum", "Checksum", PacketDataField.DATATYPE_NUMBER),
        new PacketDataField( "id", "ID", PacketDataField.DATATYPE_NUMBER),
        new PacketDataField( "seq", "Sequence", PacketDataField.DATATYPE_NUMBER)
      };
    }
    
    protected override bool ParsePacket()
		{
      uint type = GetUIntAt(0, 8);
      uint code = GetUIntAt(8, 8);
      string typeDsc = GetTypeDescription( type);
      string codeDsc = GetCodeDescription(type, code);
			// Each field is given its bit offset in the whole packet, m_nPos*8 plus its offset in
			// the header, so the hex dump can highlight it. For example, seq at m_nPos=34 starts
			// at bit 34*8+48 = 320. Id and seq are read for every type.
			DataValues = new LayerView.PacketDataValue[]{ 
				new PacketDataValue( "type", type, (int)(m_nPos*8), 8, type + (typeDsc==null?"":" - " + typeDsc)),
				new PacketDataValue( "code", code, (int)(m_nPos*8+8), 8, code + (codeDsc==null?"":" - " + codeDsc)),
        new PacketDataValue( "cksum", GetUIntAt(16, 16), (int)m_nPos*8+16, 16),
        new PacketDataValue( "id", GetUIntAt(32, 16), (int)m_nPos*8+32, 16),
        new PacketDataValue( "seq", GetUIntAt(48, 16), (int)m_nPos*8+48, 16)
      };
      // The description falls back to "[Unknown Type]" when the type number is not in the table.
      Description = "ICMP " + (typeDsc==null?"[Unknown Type]":typeDsc);

			return true;
		}

    #endregion

    #region RFC 792 and RFC 950 Appendices

    private static string GetTypeDescription(uint nType)
    {
      switch (nType)
      {
        case 0:
          return "Echo Reply";
        case 3:
          return "Destination Unreachable";
        case 4:
          return "Source Quench";
        case 5:
          return "Redirect Message";
        case 6:
          return "Alternate Host Address";
        case 8:
          return "Echo Request";
        case 9:
          return "Router Advertisement";
        case 10:
          return "Router Solicitation";
        case 11:
          return "Time Exceeded";
        case 12:
          return "Parameter Problem";
        case 13:
          return "Timestamp";
        case 14:
          return "Timestamp Reply";
        case 15:
          return "Information Request";
        case 16:
          return "Information Reply";
        case 17:
          return "Address Mask Request";
        case 18:
          return "Address Mask Reply";
        case 30:
          return "Traceroute";
        case 31:
          return "Datagram Conversion Error";
        case 32:
          return "Mobile Host Redirect";
        case 33:
          return "Where-Are-You";
        case 34:
          return "Here-I-Am";
        case 35:
          return "Mobile Registration Request";
        case 36:
          return "Mobile Registration Reply";
        case 37:
          return "Domain Name Request";
        case 38:
          return "Domain Name Reply";
        case 39:
          return "SKIP Algorithm Discovery";
        case 40:
          return "Photuris";
        case 41:
          return "Experimental";
      }
      // Null means there is no name. Callers then show only the number.
      return null;
    }

    private static string GetCodeDescription(uint nType, uint nCode)
    {
      // Type and code are packed into one key as type*256 + code. For example, type 3 code 1 gives
      // 0x0301, so codes are only meaningful per type.
      switch ((nType << 8) | nCode)
      {
        case 0x0300:
          return "Destination network unreachable";
        case 0x0301:
          return "Destination host unreachable";
        case 0x0302:
          return "Destination protocol unreachable";
        case 0x0303:
          return "Destination port unreachable";
        case 0x0304:
          return "Fragmentation required, and DF set";
        case 0x0305:
          return "Source route failed";
        case 0x0306:
          return "Destination network unknown";
        case 0x0307:
          return "Destination host unknown";
        case 0x0308:
          return "Source host isolated";
        case 0x0309:
          return "Network administratively prohibited";
        case 0x030a:
          return "Host administratively prohibited";
        case 0x030b:
          return "Network unreachable for TOS";
        case 0x030c:
          return "Host unreachable for TOS";
        case 0x030d:
          return "Communication administratively prohibited";
        case 0x030e:
          return "Host precedence violation";
        case 0x030f:
          return "Precedence cutoff in effect";

        case 0x0500:
          return "Redirect for network";
        case 0x0501:
          return "Redirect for host";
        case 0x0502:
          return "Redirect for TOS & network";
        case 0x0503:
          return "Redirect for TOS & host";

        case 0x0600:
          return "Alternate host address";

        case 0x0900:
          return "Router advertisement";
        case 0x0910:
          return "No route common traffic";

        case 0x0b00:
          return "TTL exceeded in transit";
        case 0x0b01:
          return "Fragment reassembly time exceeded";

        case 0x0c00:
          return "Pointer indicates the error";
        case 0x0c01:
          return "Missing a required option";
        case 0x0c02:
          return "Bad length";
        case 0x2800:
          return "Bad SPI";
        case 0x2801:
          return "Authentication failed";
        case 0x2802:
          return "Decompression failed";
        case 0x2803:
          return "Decryption failed";
        case 0x2804:
          return "Need authentication";
        case 0x2805:
          return "Need authorization";
      }
      // Pairs not listed return null, and the code is then shown as a bare number.
      return null;
    }

    #endregion
  }
}
