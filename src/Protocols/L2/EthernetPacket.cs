using System;

namespace LayerView.Protocols.L2
{
    /// <summary>
    /// Ethernet II frame: 6-byte destination, 6-byte source, 2-byte type, then the layer 3 packet.
    /// </summary>
    public class EthernetPacket : Layer2Packet
    {
        private static readonly uint HEADERLENGTH = 14;

        /// <summary>
        /// Parameterless instance used for metadata and for address formatting.
        /// </summary>
        public EthernetPacket() { }

        public EthernetPacket(ref byte[] packet, uint nPos, uint nLen) : base(ref packet, nPos, nLen) { }

        public override string Name
        {
            get { return "Ethernet"; }
        }

        public override uint HeaderLength
        {
            get { return HEADERLENGTH; }
        }

        public uint EtherType
        {
            get { return GetUIntAt(96, 16); }
        }

        public override bool IsOK()
        {
            return m_packet != null && m_packet.Length - m_nPos >= HEADERLENGTH;
        }

        /// <summary>
        /// Formats six bytes as "00-11-22-33-44-55".
        /// </summary>
        public string ToProtocolAddressString(byte[] byAddr)
        {
            if (byAddr == null || byAddr.Length < 6)
                return "-";
            return BitConverter.ToString(byAddr, 0, 6);
        }

        public override string GetSrcAddress()
        {
            return ToProtocolAddressString(GetBytesAt(6, 6));
        }

        public override string GetDstAddress()
        {
            return ToProtocolAddressString(GetBytesAt(0, 6));
        }

        public override PacketDataField[] GetAllDataFields()
        {
            PacketDataField[] fields = new PacketDataField[3];
            fields[0] = new PacketDataField("dstmac", "Dst MAC", PacketDataField.DATATYPE_STRING);
            fields[1] = new PacketDataField("srcmac", "Src MAC", PacketDataField.DATATYPE_STRING);
            fields[2] = new PacketDataField("type", "Type", PacketDataField.DATATYPE_NUMBER);
            return fields;
        }

        protected override bool ParsePacket()
        {
            if (!IsOK())
            {
                Error = "Frame shorter than an Ethernet header";
                return false;
            }
            uint nType = EtherType;
            Layer3Packet l3 = LayerView.Protocol.FromEtherType(nType);
            PacketDataValue[] values = new PacketDataValue[3];
            values[0] = new PacketDataValue("dstmac", GetDstAddress(), (int)m_nPos * 8, 48);
            values[1] = new PacketDataValue("srcmac", GetSrcAddress(), (int)m_nPos * 8 + 48, 48);
            values[2] = new PacketDataValue("type", nType, (int)m_nPos * 8 + 96, 16,
                String.Format("0x{0:X4}", nType) + (l3 == null ? "" : " - " + l3.Name));
            DataValues = values;

            Description = "Ethernet " + GetSrcAddress() + " ==> " + GetDstAddress();

            return true;
        }

        /// <summary>
        /// The layer 3 packet after the 14-byte header, or null for a short frame or an unknown type.
        /// </summary>
        public override Layer3Packet GetLayer3Packet()
        {
            if (!IsOK())
                return null;
            return LayerView.Protocol.FromEtherType(EtherType, ref m_packet, m_nPos + HEADERLENGTH, (uint)m_packet.Length - m_nPos - HEADERLENGTH);
        }
    }
}
