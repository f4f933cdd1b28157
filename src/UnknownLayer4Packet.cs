namespace LayerView
{
    /// <summary>
    /// Fallback for IP protocol numbers that have no decoder: it has no fields, no ports and no
    /// header.
    /// </summary>
    public class UnknownLayer4Packet : Layer4Packet
    {
        public UnknownLayer4Packet(ref byte[] packet, uint nPos, uint nLen) : base(ref packet, nPos, nLen) { }

        public override string Name
        {
            get
            {
                return "[Unknown]";
            }
        }
        public override byte IPv4ProtocolNumber
        {
            get { return 0; }
        }
        public override PacketDataField[] GetAllDataFields()
        {
            return new PacketDataField[0];
        }
        protected override bool ParsePacket()
        {
            DataValues = new PacketDataValue[0];
            Description = "[Unknown]";
            return true;
        }
        public override int GetSrcPort()
        {
            // -1 means no port, since this layer has no port fields.
            return -1;
        }
        public override int GetDstPort()
        {
            return -1;
        }
        public override uint HeaderLength
        {
            get { return 0; }
        }
    }
}
