namespace LayerView.Protocols.L4
{
    /// <summary>
    /// Represents a single UDP packet.
    /// </summary>
    class UDPPacket : Layer4Packet
    {
        /// <summary>
        /// A UDP header is 8 bytes, so a shorter buffer gives null, not a packet. The check uses
        /// the buffer length, not nLen.
        /// </summary>
        public static UDPPacket ParseUDPPacket(ref byte[] packet, uint nPos, uint nLen)
        {
            if (packet.Length - nPos < 8)
            {
                return null;
            }
            return new UDPPacket(ref packet, nPos, nLen);
        }

        public UDPPacket()
            : base()
        {
        }

        private UDPPacket(ref byte[] packet, uint nPos, uint nLen)
            : base(ref packet, nPos, nLen)
        {

        }

        /// <summary>
        /// Returns the name of the Layer4 packet protocol mechanism.
        /// </summary>
        public override string Name
        {
            get { return "UDP"; }
        }

        /// <summary>
        /// Returns the IPProtocol number.
        /// </summary>
        public override byte IPv4ProtocolNumber
        {
            get { return 17; }
        }

        /// <summary>
        /// Returns the source port.
        /// </summary>
        public override int GetSrcPort()
        {
            // The offsets given to GetUIntAt are in bits from the start of this header. Source
            // port is bits 0 to 15, destination port is bits 16 to 31.
            return (int)GetUIntAt(0, 16);
        }

        /// <summary>
        /// Returns the destination port.
        /// </summary>
        public override int GetDstPort()
        {
            return (int)GetUIntAt(16, 16);
        }

        /// <summary>
        /// Returns the length of the header.
        /// </summary>
        public override uint HeaderLength
        {
            get { return 8; }
        }

        /// <summary>
        /// Gets an array of PacketDataFields.
        /// </summary>
        public override PacketDataField[] GetAllDataFields()
        {
            // The IDs here must match the names used in ParsePacket, so each value can be linked
            // to its field.
            PacketDataField[] ret = new PacketDataField[4];

            ret[0] = new PacketDataField("srcport", "Src Port", PacketDataField.DATATYPE_NUMBER);
            ret[1] = new PacketDataField("dstport", "Dst Port", PacketDataField.DATATYPE_NUMBER);
            ret[2] = new PacketDataField("len", "Length", PacketDataField.DATATYPE_NUMBER);
            ret[3] = new PacketDataField("cksum", "Checksum", PacketDataField.DATATYPE_NUMBER);

            return ret;
        }

        /// <summary>
        /// Parse packet in the derived class.
        /// </summary>
        protected override bool ParsePacket()
        {
            uint nSrcPort = GetUIntAt(0, 16);
            uint nDstPort = GetUIntAt(16, 16);

            // Construct data values
            PacketDataValue[] values = new PacketDataValue[4];
            // Bit positions are counted from the start of the whole packet: m_nPos is a byte
            // offset, so it is multiplied by 8. For example, a header at byte 20 puts the length
            // field at bit 160 + 32 = 192.
            values[0] = new PacketDataValue("srcport", nSrcPort, (int)m_nPos * 8, 16);
            values[1] = new PacketDataValue("dstport", nDstPort, ((int)m_nPos * 8) + 16, 16);
            // The length and checksum are shown as they are in the header. They are not checked.
            values[2] = new PacketDataValue("len", GetUIntAt(32, 16), ((int)m_nPos * 8) + 32, 16);
            values[3] = new PacketDataValue("cksum", GetUIntAt(48, 16), ((int)m_nPos * 8) + 48, 16);
            DataValues = values;

            Description = "UDP " + nSrcPort + " ==> " + nDstPort;

            return true;
        }
    }
}
