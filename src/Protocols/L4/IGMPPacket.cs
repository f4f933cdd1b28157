using System;
using System.Collections.Generic;

namespace LayerView.Protocols.L4 {
    /// <summary>
    /// A data model representing sophisticated IGMP (RFC2236 / RFC3376) packet
    /// </summary>
    public class IGMPPacket : Layer4Packet {
        #region Static Methods and Variables

        public static IGMPPacket ParseIGMPPacket(ref byte[] packet, uint nPos, uint nLen) {
            return new IGMPPacket(ref packet, nPos, nLen);
        }

        #endregion

        #region Plugin-Related Methods

        public IGMPPacket() {
        }

        private IGMPPacket(ref byte[] packet, uint nPos, uint nLen)
          : base(ref packet, nPos, nLen) {
        }

        public override string Name {
            get { return "IGMP"; }
        }

        public override byte IPv4ProtocolNumber {
            get { return 2; }
        }

        public override uint HeaderLength {
            get { return ((uint) m_packet.Length) - m_nPos; }
        }

        public override int GetSrcPort() {
            return -1;
        }

        public override int GetDstPort() {
            return -1;
        }

        public override PacketDataField[] GetAllDataFields() {
            return new PacketDataField[] {
        new PacketDataField("type", "Type", PacketDataField.DATATYPE_NUMBER, "The IGMP packet type code.\r\n\r\n17 = Membership query\r\n34 = Membership report"),
        new PacketDataField("maxrespcode", "Max Resp Code", PacketDataField.DATATYPE_NUMBER, "The IGMP max response code, which defines the maximum time allowed before sending a report. For IGMPv1 and IGMPv2 queries this is set to zero."),
        new PacketDataField("maxresptime", "Max Resp Time", PacketDataField.DATATYPE_NUMBER, "The IGMP max response time, which is defined in the packet by the Max Response Code."),
        new PacketDataField("cksum", "Checksum", PacketDataField.DATATYPE_NUMBER, "IGMP checksum to ensure data accuracy. Calculated as the 16-bit one's complement of the one's complement sum of the whole IGMP message."),
        new PacketDataField("groupip", "Group Address", PacketDataField.DATATYPE_STRING, "The IGMP multicast address being queried (set to zero for a General Query)."),
        new PacketDataField("resv", "Reserved", PacketDataField.DATATYPE_NUMBER, "Reserved for future use"),
        new PacketDataField("s", "S Flag", PacketDataField.DATATYPE_NUMBER, "The IGMP S-Flag.\r\n\r\n1 = Suppress router-side processing\r\n0 = Do not suppress router-side processing"),
        new PacketDataField("qrv", "Querier Robustness", PacketDataField.DATATYPE_NUMBER, "The IGMP Querier's Robustness Variable, which indicates on a scale of 1 through 7 how susceptible to packet loss the querier is known to be."),
        new PacketDataField("qqic", "Querier Interval Code", PacketDataField.DATATYPE_NUMBER, "The IGMP Querier's Query Interval Code, which defines the number of seconds between General Queries that the querier will send."),
        new PacketDataField("qqit", "Querier Interval Time", PacketDataField.DATATYPE_NUMBER, "The IGMP Querier's Query Interval Time, which defines the number of seconds between General Queries that the querier will send. It is defined in the packet by the Querier's Query Interval Code value."),
        new PacketDataField("numsources", "Num Sources", PacketDataField.DATATYPE_NUMBER, "The IGMP number of sources, which indicates how many source addresses are mentioned in the packet."),
        new PacketDataField("numgroups", "Num Group Recs", PacketDataField.DATATYPE_NUMBER, "The number of IGMP Group Records that this packet contains."),
        new PacketDataField("srcaddr", "Source Address", PacketDataField.DATATYPE_NUMBER, "An IGMP Source IP address."),
        new PacketDataField("group.type", "Type", PacketDataField.DATATYPE_NUMBER, "The IGMP Group Record type.\r\n\r\n1 = Current-State Record / MODE_IS_INCLUDE\r\n2 = Current-State Record / MODE_IS_EXCLUDE\r\n3 = Filter-Mode-Change Record / CHANGE_TO_INCLUDE_MODE\r\n4 = Filter-Mode-Change Record / CHANGE_TO_EXCLUDE_MODE\r\n5 = Source-List-Change Record / ALLOW_NEW_SOURCES\r\n6 = Source-List-Change Record / BLOCK_OLD_SOURCES"),
        new PacketDataField("group.auxlen", "Aux Data Len", PacketDataField.DATATYPE_NUMBER, "The number of 4-byte blocks taken up by the auxiliary data portion at the end of this packet."),
        new PacketDataField("group.numsources", "Num Sources", PacketDataField.DATATYPE_NUMBER, "The IGMP group record number of sources, which indicates how many source addresses are mentioned in the group record."),
        new PacketDataField("group.mcaddr", "Multicast IP", PacketDataField.DATATYPE_STRING, "The multicast IP address that this group record refers to."),
        new PacketDataField("group.srcaddr", "Source IP", PacketDataField.DATATYPE_STRING, "An IGMP Group Record source IP address"),
        new PacketDataField("group.aux", "Aux Data", PacketDataField.DATATYPE_BYTEARRAY, "Auxiliary data added to this group record"),
      };
        }

        #endregion

        #region Utility Methods

        protected override bool ParsePacket() {
            uint nType = GetUIntAt(0, 8);
            string pt = GetTypeDescription(nType);
            List<PacketDataValue> vals = new List<PacketDataValue>();
            vals.Add(new PacketDataValue("type", nType, ((int) m_nPos) * 8, 8, "" + nType + (pt != null ? " - " + pt : "")));
            if (nType == PACKETTYPE_MEMBERSHIP_QUERY) {
                uint nRespCode = GetUIntAt(8, 8);
                uint nMaxResp = (nRespCode < 128 ? nRespCode : (((GetUIntAt(12, 4) | 0x10) << ((int) (3 + GetUIntAt(9, 3))))));
                uint nVersion = 3;
                uint nDataSize = ((uint) m_packet.Length) - m_nPos;
                if (nDataSize != 8 && nDataSize < 12) {
                    Error = "Invalid packet length: RFC 3376 requires v1/2 IGMP packets to be 8 bytes in length, and v3 packets to be >=12 bytes in length";
                    return false;
                }
                if (nDataSize == 8) {
                    nVersion = (uint) (nRespCode == 0 ? 1 : 2);
                }
                uint nQQIC = (nVersion == 3 ? GetUIntAt(72, 8) : 0);
                uint nQQIT = (nQQIC < 128 ? nQQIC : (((GetUIntAt(76, 4) | 0x10) << ((int) (3 + GetUIntAt(73, 3))))));
                uint nSources = (nVersion == 3 ? GetUIntAt(80, 16) : 0);
                vals.Add(new PacketDataValue("maxrespcode", nRespCode, ((int) m_nPos) * 8 + 8, 8));
                vals.Add(new PacketDataValue("maxresptime", nMaxResp, ((int) m_nPos) * 8 + 8, 8));
                vals.Add(new PacketDataValue("cksum", GetUIntAt(16, 16), ((int) m_nPos) * 8 + 16, 16));
                vals.Add(new PacketDataValue("groupip", Protocol.ToIPv4Address(GetBytesAt(4, 4)), ((int) m_nPos) * 8 + 32, 32));
                if (nVersion == 3) {
                    vals.Add(new PacketDataValue("resv", GetUIntAt(64, 4), ((int) m_nPos) * 8 + 64, 4));
                    vals.Add(new PacketDataValue("s", GetUIntAt(68, 1), ((int) m_nPos) * 8 + 68, 1));
                    vals.Add(new PacketDataValue("qrv", GetUIntAt(69, 3), ((int) m_nPos) * 8 + 69, 3));
                    vals.Add(new PacketDataValue("qqic", nQQIC, ((int) m_nPos) * 8 + 72, 8));
                    vals.Add(new PacketDataValue("qqit", nQQIT, ((int) m_nPos) * 8 + 72, 8));
                    vals.Add(new PacketDataValue("numsources", nSources, ((int) m_nPos) * 8 + 80, 16));
                    for (uint i = 0; i < nSources && ((m_nPos + 12 + ((i + 1) * 4)) <= m_packet.Length); i++) {
                        vals.Add(new PacketDataValue("srcaddr", Protocol.ToIPv4Address(GetBytesAt(12 + (i * 4), 4)), ((int) m_nPos) * 8 + 96 + (int) (i * 32), 32, new uint[] { i }));
                    }
                }
                Description = "IGMP " + pt;
            }
            else if (nType == PACKETTYPE_MEMBERSHIP_REPORTv3) {
                if (((uint) m_packet.Length) < m_nPos + 8) {
                    Error = "Invalid packet length: RFC 3376 requires v3 membership reports to be >=8 bytes in length";
                    return false;
                }
                uint nGroups = GetUIntAt(48, 16);
                vals.Add(new PacketDataValue("resv", GetUIntAt(8, 8), ((int) m_nPos) * 8 + 8, 8));
                vals.Add(new PacketDataValue("cksum", GetUIntAt(16, 16), ((int) m_nPos) * 8 + 16, 16));
                vals.Add(new PacketDataValue("resv", GetUIntAt(32, 16), ((int) m_nPos) * 8 + 32, 16, new uint[] { 1 }));
                vals.Add(new PacketDataValue("numgroups", nGroups, ((int) m_nPos) * 8 + 48, 16));

                //now the group records...
                for (uint nOffset = 64, j = 0; j < nGroups && ((m_nPos + (nOffset / 8) + 8) <= m_packet.Length); j++) {
                    //read each group out
                    uint nGroupType = GetUIntAt(nOffset, 8);
                    nOffset += 8; //aux
                    uint nAuxLen = GetUIntAt(nOffset, 8);
                    nOffset += 8; //numsrc
                    uint nSources = GetUIntAt(nOffset, 16);
                    nOffset += 16; //mcaddr
                    vals.Add(new PacketDataValue("group.type", nGroupType, ((int) m_nPos) * 8 + ((int) nOffset) - 32, 8, new uint[] { j, 0 }, "" + nGroupType + " - " + GetGroupTypeDescription(nGroupType)));
                    vals.Add(new PacketDataValue("group.auxlen", nAuxLen, ((int) m_nPos) * 8 + ((int) nOffset) - 24, 8, new uint[] { j, 0 }));
                    vals.Add(new PacketDataValue("group.numsources", nSources, ((int) m_nPos) * 8 + ((int) nOffset) - 16, 16, new uint[] { j, 0 }));
                    vals.Add(new PacketDataValue("group.mcaddr", Protocol.ToIPv4Address(GetBytesAt(nOffset / 8, 4)), ((int) m_nPos) * 8 + ((int) nOffset) + 0, 32, new uint[] { j, 0 }));
                    nOffset += 32; //srcaddrs
                    for (uint i = 0; i < nSources && ((m_nPos + (nOffset / 8) + 4) <= m_packet.Length); i++) {
                        vals.Add(new PacketDataValue("group.srcaddr", Protocol.ToIPv4Address(GetBytesAt(nOffset / 8, 4)), ((int) m_nPos) * 8 + ((int) nOffset) + 0, 32, new uint[] { j, i }));
                        nOffset += 32;
                    }
                    // The aux data length counts 4-byte words.
                    if ((m_nPos + (nOffset / 8) + nAuxLen * 4) > m_packet.Length) {
                        break;
                    }
                    vals.Add(new PacketDataValue("group.aux", GetBytesAt(nOffset / 8, nAuxLen * 4), ((int) m_nPos) * 8 + ((int) nOffset) + 0, (int) nAuxLen * 32, new uint[] { j, 0 }));
                    nOffset += nAuxLen * 32; //aux
                }
                Description = "IGMP " + pt;
            }
            else {
                Description = "IGMP"; //Error condition in packet
            }
            DataValues = vals.ToArray();
            return true;
        }

        private static string GetTypeDescription(uint nType) {
            switch (nType) {
                case PACKETTYPE_MEMBERSHIP_QUERY:
                    return "Membership query";
                case PACKETTYPE_MEMBERSHIP_REPORTv3:
                    return "Membership report";
                default:
                    return null;
            }
        }

        private static string GetGroupTypeDescription(uint nType) {
            switch (nType) {
                case GROUPTYPE_MODE_IS_INCLUDE:
                    return "Current-State Record / MODE_IS_INCLUDE";
                case GROUPTYPE_MODE_IS_EXCLUDE:
                    return "Current-State Record / MODE_IS_EXCLUDE";
                case GROUPTYPE_CHANGE_TO_INCLUDE_MODE:
                    return "Filter-Mode-Change Record / CHANGE_TO_INCLUDE_MODE";
                case GROUPTYPE_CHANGE_TO_EXCLUDE_MODE:
                    return "Filter-Mode-Change Record / CHANGE_TO_EXCLUDE_MODE";
                case GROUPTYPE_ALLOW_NEW_SOURCES:
                    return "Source-List-Change Record / ALLOW_NEW_SOURCES";
                case GROUPTYPE_BLOCK_OLD_SOURCES:
                    return "Source-List-Change Record / BLOCK_OLD_SOURCES";
                default:
                    return null;
            }
        }
        #endregion
        #region Constants
        private const uint PACKETTYPE_MEMBERSHIP_QUERY = 0x11;
        private const uint PACKETTYPE_MEMBERSHIP_REPORTv3 = 0x22;
        private const uint GROUPTYPE_MODE_IS_INCLUDE = 0x1;
        private const uint GROUPTYPE_MODE_IS_EXCLUDE = 0x2;
        private const uint GROUPTYPE_CHANGE_TO_INCLUDE_MODE = 0x3;
        private const uint GROUPTYPE_CHANGE_TO_EXCLUDE_MODE = 0x4;
        private const uint GROUPTYPE_ALLOW_NEW_SOURCES = 0x5;
        private const uint GROUPTYPE_BLOCK_OLD_SOURCES = 0x6;
        #endregion
    }
}
