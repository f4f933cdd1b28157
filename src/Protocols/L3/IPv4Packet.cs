using System;
using LayerView.Protocols.L3;
using LayerView.Protocols.L4;

namespace LayerView.Protocols.L3
{
    /// <summary>
    /// IPv4 header decoder; all getters give bit offsets from the start of this header.
    /// </summary>
    public class IPv4Packet : Layer3Packet
    {
        private static uint MINLENGTH = 20;

        public static IPv4Packet ParseIPv4Packet(ref byte[] packet, uint nPos, uint nLen)
        {
            
            // Only checks that 20 bytes remain after nPos; IHL and total length are not checked
            // here.
            if (packet.Length - nPos < MINLENGTH)
            {
                return null; // not enough space for bytes
            }
            else
            {
                return new IPv4Packet(ref packet, nPos, nLen);
            }
        }

        /// <summary>
        /// Parameterless instance used for metadata and for address formatting with no packet
        /// behind it.
        /// </summary>
        public IPv4Packet() { }

        private IPv4Packet(ref byte[] packet, uint nPos, uint nLen) : base(ref packet, nPos, nLen) { }

        public override string Name
        {
            get { return "IPv4"; }
        }

        public override ushort EtherType
        {
            get { return 0x0800; }
        }

        public override string  ToProtocolAddressString(byte[] byAddr, int nPos)
        {
 	        UInt32 nAddr = 0;
            if (byAddr.Length < nPos + 4)
                return "-";
            // Reads four bytes big-endian from nPos, so C0 A8 00 01 gives 192.168.0.1.
            for (int i = 0; i < 4; i++)
                nAddr |= (UInt32)byAddr[i + nPos] << (3 - i) * 8;
            return ToIPv4Address(nAddr);
        }

        public override PacketDataField[] GetAllDataFields()
        {
            PacketDataField[] fields = new PacketDataField[13];
            fields[0] = new PacketDataField("version", "Version", PacketDataField.DATATYPE_NUMBER);
            fields[1] = new PacketDataField("headerlen", "Header Len", PacketDataField.DATATYPE_NUMBER);
            fields[2] = new PacketDataField("tos", "TOS", PacketDataField.DATATYPE_NUMBER);
            fields[3] = new PacketDataField("totallen", "Length", PacketDataField.DATATYPE_NUMBER);
            fields[4] = new PacketDataField("id", "ID", PacketDataField.DATATYPE_NUMBER);
            fields[5] = new PacketDataField("flags", "Flags", PacketDataField.DATATYPE_NUMBER);
            fields[6] = new PacketDataField("fragment", "Fragment", PacketDataField.DATATYPE_NUMBER);
            fields[7] = new PacketDataField("ttl", "TTL", PacketDataField.DATATYPE_NUMBER);
            fields[8] = new PacketDataField("protocol", "Protocol", PacketDataField.DATATYPE_NUMBER);
            fields[9] = new PacketDataField("checksum", "Checksum", PacketDataField.DATATYPE_NUMBER);
            fields[10] = new PacketDataField("srcip", "Src IP", PacketDataField.DATATYPE_STRING);
            fields[11] = new PacketDataField("dstip", "Dst IP", PacketDataField.DATATYPE_STRING);
            fields[12] = new PacketDataField("options", "Options", PacketDataField.DATATYPE_BYTEARRAY);
            return fields;
        }

        protected override bool ParsePacket()
        {
            string sSrcIP = ToIPv4Address(SourceAddress);
            string sDstIP = ToIPv4Address(DestinationAddress);
            PacketDataValue[] dataValues = new PacketDataValue[13];
            // Bit positions are absolute in the whole frame: the header start in bytes times 8
            // plus the field offset.
            dataValues[0] = new PacketDataValue("version", Version, (int)m_nPos * 8, 4);
            dataValues[1] = new PacketDataValue("headerlen", IHL, (int)m_nPos * 8 + 4, 4);
            dataValues[2] = new PacketDataValue("tos", TypeOfService, (int)m_nPos * 8 + 8, 8);
            dataValues[3] = new PacketDataValue("totallen", TotalLength, (int)m_nPos * 8 + 16, 16);
            dataValues[4] = new PacketDataValue("id", Identification, (int)m_nPos * 8 + 32, 16);
            dataValues[5] = new PacketDataValue("flags", Flags, (int)m_nPos * 8 + 48, 3);
            dataValues[6] = new PacketDataValue("fragment", FragmentOffset, (int)m_nPos * 8 + 51, 13);
            dataValues[7] = new PacketDataValue("ttl", TimeToLive, (int)m_nPos * 8 + 64, 8);
            dataValues[8] = new PacketDataValue("protocol", Protocol, (int)m_nPos * 8 + 72, 8);
            dataValues[9] = new PacketDataValue("checksum", HeaderChecksum, (int)m_nPos * 8 + 80, 16);
            dataValues[10] = new PacketDataValue("srcip", sSrcIP, (int)m_nPos * 8 + 96, 32);
            dataValues[11] = new PacketDataValue("dstip", sDstIP, (int)m_nPos * 8 + 128, 32);
            // Options sit after the fixed 20 bytes; their width is zero when IHL is 5 or less.
            dataValues[12] = new PacketDataValue("options", Options, (int)m_nPos * 8 + 160, (int)OptionsLength * 8);

            DataValues = dataValues;

            Description = "IPv4 " + sSrcIP + " ==> " + sDstIP;

            return true;
        }

        public override string GetSrcAddress()
        {
            return ToIPv4Address(SourceAddress);
        }

        public override string GetDstAddress()
        {
            return ToIPv4Address(DestinationAddress);
        }

        private static String ToIPv4Address(uint ip)
        {
            return String.Format("{0:d}.{1:d}.{2:d}.{3:d}", (ip >> 24) & 0xff, (ip >> 16) & 0xff, (ip >> 8) & 0xff, ip & 0xff);
        }

        public uint Version // 4 bits
        {
            get { return GetUIntAt(0, 4); }
        }
        public uint IHL  // 4 bits
        {
            get { return GetUIntAt(4, 4); }
        }

        /// <summary>
        /// IHL counts 32-bit words, so an IHL of 5 gives a 20-byte header.
        /// </summary>
        public override uint HeaderLength
        {
            get { return IHL * 4; }
        }

        public uint TypeOfService // 8 bits
        {
            get { return GetUIntAt(8, 8); }
        }

        public override uint TotalLength // 16 bits
        {
            get { return GetUIntAt(16, 16); }
        }

        public uint Identification // 16 bits
        {
            get { return GetUIntAt(32, 16); }
        }

        public uint Flags // 3 bits 
        {
            get { return GetUIntAt(48, 3); }
        }

        public uint FragmentOffset // 13 bits 
        {
            get { return GetUIntAt(51, 13); }
        }

        public uint TimeToLive // 8 bits
        {
            get { return GetUIntAt(64, 8); }
        }

        public UInt32 Protocol // 8 bits
        {
            get { return GetUIntAt(72, 8); }
        }

        public uint HeaderChecksum // 16bits
        {
            get { return GetUIntAt(80, 16); }
        }

        public UInt32 SourceAddress
        {
            get { return GetUIntAt(96, 32); }
        }

        public UInt32 DestinationAddress
        {
            get { return GetUIntAt(128, 32); }
        }

        public byte[] Options
        {
            get { return GetBytesAt(MINLENGTH, OptionsLength); }
        }

        private uint OptionsLength
        {
            get
            {
                uint nIHL = IHL;
                if (nIHL <= 5)
                    return 0;
                long nAvailable = (long)m_packet.Length - m_nPos - MINLENGTH;
                if (nAvailable <= 0)
                    return 0;
                // Options are clipped to the bytes actually captured. For example an IHL of 8 asks
                // for 12 bytes, but only 7 are returned if just 7 remain.
                return (uint)Math.Min((long)(nIHL - 5) * 4, nAvailable);
            }
        }

        public override uint GetDataLength()
        {
            uint nTotal = TotalLength;
            uint nHeader = IHL * 4;
            // Returns 0 rather than wrapping when the total length is smaller than the header.
            return nTotal > nHeader ? nTotal - nHeader : 0;
        }

        public override Layer4Packet GetLayer4Packet()
        {
            // The layer 4 header starts after the IPv4 header, taking the length from IHL and not
            // from the fixed 20 bytes.
            uint nNewPos = m_nPos + HeaderLength;

            if (nNewPos >= m_packet.Length)
                return null;

            uint nTotal = this.TotalLength;
            uint nHeader = this.HeaderLength;
            // A total length at or below the header length gives the payload a length of 0.
            return LayerView.Protocol.FromIPv4ProtocolNumber(this.Protocol, ref m_packet, nNewPos, nTotal > nHeader ? nTotal - nHeader : 0);
        }

    }
}
