using System;
using LayerView.Protocols.L2;
using LayerView.Protocols.L3;
using LayerView.Protocols.L4;

namespace LayerView
{
    /// <summary>
    /// Maps EtherType and IPv4 protocol numbers to packet decoders.
    /// </summary>
    public class Protocol
    {
        /// <summary>
        /// Returns empty instances that carry only metadata, for type lookups without packet bytes.
        /// </summary>
        public static Layer3Packet FromEtherType(uint nEtherType)
        {
            switch (nEtherType)
            {
                case 0x0800:
                    return new IPv4Packet();
                case 0x0806:
                    return new ARPPacket();
                default:
                    return null;
            }
        }

        /// <summary>
        /// The decoder may return null when the bytes are too short; unknown EtherTypes also give
        /// null.
        /// </summary>
        public static Layer3Packet FromEtherType(uint nEtherType, ref byte[] byPacket, uint nPos, uint nLen)
        {
            switch (nEtherType)
            {
                case 0x0800:
                    return IPv4Packet.ParseIPv4Packet(ref byPacket, nPos, nLen);
                case 0x0806:
                    return ARPPacket.ParseARPPacket(ref byPacket, nPos, nLen);
                default:
                    return null;
            }
        }

        public static Layer4Packet FromIPv4ProtocolNumber(uint nProtocol, ref byte[] byPacket, uint nPos, uint nLen)
        {
            switch (nProtocol)
            {
                case 1: 
                    return ICMPPacket.ParseICMPPacket(ref byPacket, nPos, nLen);
                case 2:
                    return IGMPPacket.ParseIGMPPacket(ref byPacket, nPos, nLen);
                case 6:
                    return TCPPacket.ParseTCPPacket(ref byPacket, nPos, nLen);
                case 17:
                    return UDPPacket.ParseUDPPacket(ref byPacket, nPos, nLen);
                default:
                    // Unknown protocol numbers never give null; they get a placeholder packet so
                    // decoding can go on.
                    return new UnknownLayer4Packet(ref byPacket, nPos, nLen);
            }
        }

        public static String ToIPv4Address(byte[] byAddr)
        {
            return ToIPv4Address(byAddr, 0);
        }

        public static String ToIPv4Address(byte[] byAddr, int nPos)
        {
            return new IPv4Packet().ToProtocolAddressString(byAddr, nPos);
        }

        public static String ToIPv6Address(byte[] byAddr)
        {
            return ToIPv6Address(byAddr, 0);
        }

        public static String ToIPv6Address(byte[] byAddr, int nPos)
        {
            // Every input gives the same placeholder text.
            return "[IPv6]";
        }

        public static String ToMACAddress(byte[] byAddr)
        {
            return new EthernetPacket().ToProtocolAddressString(byAddr);
        }
        
    }
}
