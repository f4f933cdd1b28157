using System;

namespace LayerView.Protocols.L3
{
    /// <summary>
    /// ARP packet for IPv4 over Ethernet; the sender and target protocol addresses are its source
    /// and destination. It carries no layer 4 packet.
    /// </summary>
    public class ARPPacket : Layer3Packet
    {
        private static uint MINLENGTH = 28;

        /// <summary>
        /// Gives null when fewer than 28 bytes remain after nPos.
        /// </summary>
        public static ARPPacket ParseARPPacket(ref byte[] packet, uint nPos, uint nLen)
        {
            if (packet.Length - nPos < MINLENGTH)
                return null;
            return new ARPPacket(ref packet, nPos, nLen);
        }

        /// <summary>
        /// Parameterless instance used for metadata.
        /// </summary>
        public ARPPacket() { }

        private ARPPacket(ref byte[] packet, uint nPos, uint nLen) : base(ref packet, nPos, nLen) { }

        public override string Name
        {
            get { return "ARP"; }
        }

        public override ushort EtherType
        {
            get { return 0x0806; }
        }

        public override uint HeaderLength
        {
            get { return MINLENGTH; }
        }

        public uint Operation
        {
            get { return GetUIntAt(48, 16); }
        }

        public override string ToProtocolAddressString(byte[] byAddr, int nPos)
        {
            return new IPv4Packet().ToProtocolAddressString(byAddr, nPos);
        }

        public override string GetSrcAddress()
        {
            return ToProtocolAddressString(GetBytesAt(14, 4), 0);
        }

        public override string GetDstAddress()
        {
            return ToProtocolAddressString(GetBytesAt(24, 4), 0);
        }

        public override uint GetDataLength()
        {
            return 0;
        }

        public override Layer4Packet GetLayer4Packet()
        {
            return null;
        }

        public override PacketDataField[] GetAllDataFields()
        {
            PacketDataField[] fields = new PacketDataField[9];
            fields[0] = new PacketDataField("htype", "Hardware Type", PacketDataField.DATATYPE_NUMBER);
            fields[1] = new PacketDataField("ptype", "Protocol Type", PacketDataField.DATATYPE_NUMBER);
            fields[2] = new PacketDataField("hlen", "Hardware Len", PacketDataField.DATATYPE_NUMBER);
            fields[3] = new PacketDataField("plen", "Protocol Len", PacketDataField.DATATYPE_NUMBER);
            fields[4] = new PacketDataField("oper", "Operation", PacketDataField.DATATYPE_NUMBER);
            fields[5] = new PacketDataField("sha", "Sender MAC", PacketDataField.DATATYPE_STRING);
            fields[6] = new PacketDataField("spa", "Sender IP", PacketDataField.DATATYPE_STRING);
            fields[7] = new PacketDataField("tha", "Target MAC", PacketDataField.DATATYPE_STRING);
            fields[8] = new PacketDataField("tpa", "Target IP", PacketDataField.DATATYPE_STRING);
            return fields;
        }

        protected override bool ParsePacket()
        {
            int nBit = (int)m_nPos * 8;
            uint nOper = Operation;
            string sSrc = GetSrcAddress();
            string sDst = GetDstAddress();
            PacketDataValue[] values = new PacketDataValue[9];
            values[0] = new PacketDataValue("htype", GetUIntAt(0, 16), nBit, 16);
            values[1] = new PacketDataValue("ptype", GetUIntAt(16, 16), nBit + 16, 16);
            values[2] = new PacketDataValue("hlen", GetUIntAt(32, 8), nBit + 32, 8);
            values[3] = new PacketDataValue("plen", GetUIntAt(40, 8), nBit + 40, 8);
            values[4] = new PacketDataValue("oper", nOper, nBit + 48, 16,
                nOper + (nOper == 1 ? " - Request" : nOper == 2 ? " - Reply" : ""));
            values[5] = new PacketDataValue("sha", LayerView.Protocol.ToMACAddress(GetBytesAt(8, 6)), nBit + 64, 48);
            values[6] = new PacketDataValue("spa", sSrc, nBit + 112, 32);
            values[7] = new PacketDataValue("tha", LayerView.Protocol.ToMACAddress(GetBytesAt(18, 6)), nBit + 144, 48);
            values[8] = new PacketDataValue("tpa", sDst, nBit + 192, 32);
            DataValues = values;

            Description = nOper == 1 ? "ARP who has " + sDst + "? Tell " + sSrc : "ARP " + sSrc + " ==> " + sDst;

            return true;
        }
    }
}
