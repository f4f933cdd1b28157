using System;
using System.Collections.Generic;

namespace LayerView.Protocols.L4
{
	/// <summary>
	/// Represents a TCP packet within an IP packet.
	/// </summary>
	class TCPPacket : Layer4Packet
	{
		public static readonly int MINLENGTH = 20;

		// We pre-compute these flags which are accessed per-field
		public static readonly uint FLAGS_FIN = 0x1;
		public static readonly uint FLAGS_SYN = 0x2;
		public static readonly uint FLAGS_RST = 0x4;
		public static readonly uint FLAGS_PSH = 0x8;
		public static readonly uint FLAGS_ACK = 0x10;
		public static readonly uint FLAGS_URG = 0x20;

		public static TCPPacket ParseTCPPacket(ref byte[] packet, uint nPos, uint nLen)
		{
			if (packet.Length - nPos < MINLENGTH)
			{
				return null;
			}
			return new TCPPacket(ref packet, nPos, nLen);
		}

		public TCPPacket() : base() {
		}

		private TCPPacket(ref byte[] packet, uint nPos, uint nLen) : base(ref packet, nPos, nLen) {
		}

		public override string Name
		{
			get { return "TCP"; }
		}

		public override byte IPv4ProtocolNumber
		{
			get { return 6; }
		}

		/// <summary>
		/// Returns the source port for the session provided by this packet
		/// </summary>
		/// <returns></returns>
		public override int GetSrcPort()
		{
			return (int)SourcePort;
		}

		/// <summary>
		/// Returns the destination port for the session provided by this packet
		/// </summary>
		/// <returns></returns>
		public override int GetDstPort()
		{
			return (int)DestinationPort;
		}

		public override uint HeaderLength {
			get { return DataOffset*4; }
		}

		/**
		 * Returns a static description of the data fields within the packet which this class
		 * offers. This includes display names and internal names.
		 * This is expected to be a static result.
		 */ 
		public override PacketDataField[] GetAllDataFields()
		{
			return new PacketDataField[] {
				new PacketDataField("srcport", "Src Port", PacketDataField.DATATYPE_NUMBER, "The source TCP port"),
				new PacketDataField("dstport", "Dst Port", PacketDataField.DATATYPE_NUMBER, "The destination TCP port"),
				new PacketDataField("seq", "Seq", PacketDataField.DATATYPE_NUMBER, "The sequence number of the first byte of data in the packet"),
				new PacketDataField("ack", "Ack", PacketDataField.DATATYPE_NUMBER, "The last segment number expected"),
				new PacketDataField("offset", "Offset", PacketDataField.DATATYPE_NUMBER, "The offset into the TCP packet at which the TCP data occurs (number of 32-bit words)"),
				new PacketDataField("reserved", "Reserved", PacketDataField.DATATYPE_NUMBER, "Reserved"),
				new PacketDataField("flags", "Flags", PacketDataField.DATATYPE_NUMBER, "The TCP flags; a bit field with bits for (in packet order) URG, ACK, PSH, RST, SYN and FIN."),
				new PacketDataField("flags.fin", "FIN", PacketDataField.DATATYPE_NUMBER, "Whether the TCP FIN (finished) flag is set, which indicates that one side is trying to close the connection. 0=not set, 1=set."),
				new PacketDataField("flags.syn", "SYN", PacketDataField.DATATYPE_NUMBER, "Whether the TCP SYN (synchronize) flag is set, which is a request to establish a connection. 0=not set, 1=set."),
				new PacketDataField("flags.rst", "RST", PacketDataField.DATATYPE_NUMBER, "Whether the TCP RST (reset) flag is set, which kills the connection. 0=not set, 1=set."),
				new PacketDataField("flags.psh", "PSH", PacketDataField.DATATYPE_NUMBER, "Whether the TCP PSH (push) flag is set, which requests that any queued data be dealt with by the protocol. 0=not set, 1=set."),
				new PacketDataField("flags.ack", "ACK", PacketDataField.DATATYPE_NUMBER, "Whether the TCP ACK (acknowledge) flag is set, which indicates that the 'ack' field contains a reference acknowledging successful receipt of data. 0=not set, 1=set."),
				new PacketDataField("flags.urg", "URG", PacketDataField.DATATYPE_NUMBER, "Whether the TCP URG (urgent) flag is set, which indicates that the 'urgent' field points to a section of data which must be processed immediately. 0=not set, 1=set."),
				new PacketDataField("window", "Window", PacketDataField.DATATYPE_NUMBER, "The TCP Window size in use (the number of bytes the recipient is willing to receive before acknowledgement)"),
				new PacketDataField("checksum", "Cksum", PacketDataField.DATATYPE_NUMBER, "The TCP checksum, used to validate accurate transfer"),
				new PacketDataField("urgent", "Urgent", PacketDataField.DATATYPE_NUMBER, "The sequence number after which the urgent data occurs"),
				new PacketDataField("options", "Options", PacketDataField.DATATYPE_BYTEARRAY, "Any TCP options")
			};
		}

		protected override bool ParsePacket()
		{
			uint nFlags = this.Flags;

			PacketDataValue[] dv = {
				new PacketDataValue("srcport", SourcePort, (int)m_nPos*8 +  0, 16),
				new PacketDataValue("dstport", DestinationPort, (int)m_nPos*8 +16, 16),
				new PacketDataValue("seq", Sequence, (int)m_nPos*8 +32, 32),
				new PacketDataValue("ack", Acknowledgement, (int)m_nPos*8 +64, 32),
				new PacketDataValue("offset", DataOffset, (int)m_nPos*8 +96, 4),				// 4 bits, 96 bits through
				new PacketDataValue("reserved", Reserved, (int)m_nPos*8 +100, 6),
				new PacketDataValue("flags", Flags, (int)m_nPos*8 +106, 6, Flags+" - "+GetFlagsDescription(Flags)),	// 6 bits, 106 bits through
				new PacketDataValue("flags.fin", ((nFlags&FLAGS_FIN)!=0)?1:0, (int)m_nPos*8 +111, 1, new uint[2]),			// 1 bit, 111 bits through
				new PacketDataValue("flags.syn", ((nFlags&FLAGS_SYN)!=0)?1:0, (int)m_nPos*8 +110, 1, new uint[2]),			// 1 bit, 110 bits through
				new PacketDataValue("flags.rst", ((nFlags&FLAGS_RST)!=0)?1:0, (int)m_nPos*8 +109, 1, new uint[2]),			// 1 bit, 109 bits through
				new PacketDataValue("flags.psh", ((nFlags&FLAGS_PSH)!=0)?1:0, (int)m_nPos*8 +108, 1, new uint[2]),			// 1 bit, 108 bits through
				new PacketDataValue("flags.ack", ((nFlags&FLAGS_ACK)!=0)?1:0, (int)m_nPos*8 +107, 1, new uint[2]),			// 1 bit, 107 bits through
				new PacketDataValue("flags.urg", ((nFlags&FLAGS_URG)!=0)?1:0, (int)m_nPos*8 +106, 1, new uint[2]),			// 1 bit, 106 bits through
				new PacketDataValue("window", Window, (int)m_nPos*8 +112, 16),
				new PacketDataValue("checksum", Checksum, (int)m_nPos*8 +128, 16),
				new PacketDataValue("urgent", Urgent, (int)m_nPos*8 +144, 16),
				new PacketDataValue("options", Options, (int)m_nPos*8 +160, (int)(this.DataOffset-5)*32)
			};
			DataValues = dv;

			// Set the description
			Description = "TCP "+SourcePort+" ==> "+DestinationPort;

			return true;
		}

		public uint SourcePort { get { return GetUIntAt(0, 16); } }
		public uint DestinationPort { get { return GetUIntAt(16, 16); } }
		public uint Sequence { get { return (uint)GetULongAt(32, 32); } }
		public uint Acknowledgement { get { return (uint)GetULongAt(64, 32); } }
		public uint DataOffset { get { return GetUIntAt(96, 4); } }
		public uint Reserved { get { return GetUIntAt(100, 4); } }
		public uint Flags { get { return GetUIntAt(106, 6); } }
		public uint Window { get { return GetUIntAt(112, 16); } }
		public uint Checksum { get { return GetUIntAt(128, 16); } }
		public uint Urgent { get { return GetUIntAt(144, 16); } }
		public byte[] Options { get { return GetBytesAt(20, (this.DataOffset-5)*4); } }

		// Map the SACK ranges as specified
		//
		public uint[][] GetSackRanges()
		{
			byte[] b = Options;
			for (int index=0; index<b.Length; /* no inc */)
			{
				byte by = b[index];
				byte leng = ((index+1<b.Length)&&(by>=2))?(b[index+1]):((byte)1);
				if (leng == 0)
				{
					break;
				}
				if ((by == 5) && (leng > 2))		// SACK option
				{
					List<uint> start = new List<uint>();
					List<uint> end = new List<uint>();

					int optionEnd = Math.Min(index+leng, b.Length);
					for (int blockPos=index+2; blockPos+8<=optionEnd; blockPos+=8)
					{
						start.Add(LayerUtilities.ToUint(b, blockPos, 4));
						end.Add(LayerUtilities.ToUint(b, blockPos+4, 4));
					}
					return new uint[][] { start.ToArray(), end.ToArray() };
				}
				index += leng;
			}
			return new uint[0][];	// none
		}

		/// <summary>
		/// Returns the textual description of the flag set for the packet
		/// </summary>
		/// <param name="nFlags"></param>
		/// <returns></returns>
		private static string GetFlagsDescription(uint nFlags)
		{
			// Sort returned flags
			string flags = "";
			if ((nFlags & FLAGS_FIN) != 0)
			{
				flags+= "FIN ";
			}
			if ((nFlags & FLAGS_SYN) != 0)
			{
				flags+= "SYN ";
			}
			if ((nFlags & FLAGS_RST) != 0)
			{
				flags+= "RST ";
			}
			if ((nFlags & FLAGS_PSH) != 0)
			{
				flags+= "PSH ";
			}
			if ((nFlags & FLAGS_ACK) != 0)
			{
				flags+= "ACK ";
			}
			if ((nFlags & FLAGS_URG) != 0)
			{
				flags+= "URG ";
			}
			return flags.Trim();
		}
	}
}
