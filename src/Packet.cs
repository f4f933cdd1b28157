using System;
using LayerView.Protocols.L2;

namespace LayerView
{
    /// <summary>
    /// One captured frame. Its layers are decoded on first use from the raw contents.
    /// </summary>
    public class Packet
    {
        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private uint m_nId;
        private byte[] m_contents;
        private ulong m_time;
        private PacketDump m_dump;
        private Session m_session;
        private bool m_bMatchesFilter = true;
        private Layer2Packet m_layer2;
        private Layer3Packet m_layer3;
        private Layer4Packet m_layer4;

        /// <summary>
        /// time is in microseconds since 1970-01-01 UTC, as PCAP files store it.
        /// </summary>
        public Packet(PacketDump dump, byte[] contents, ulong time)
        {
            m_dump = dump;
            m_contents = contents;
            m_time = time;
            m_nId = dump.GetNextPacketId();
        }

        public uint Id { get { return m_nId; } }
        public byte[] Contents { get { return m_contents; } }
        public ulong Time { get { return m_time; } }

        /// <summary>
        /// The capture time as local DateTime ticks.
        /// </summary>
        public long MsTime
        {
            get { return EPOCH.AddTicks((long)m_time * 10).ToLocalTime().Ticks; }
        }

        public PacketDump PacketDump
        {
            get { return m_dump; }
            set { m_dump = value; }
        }

        public Session Session
        {
            get { return m_session; }
            set { m_session = value; }
        }

        public bool MatchesFilter
        {
            get { return m_bMatchesFilter; }
            set { m_bMatchesFilter = value; }
        }

        public Layer2Packet Layer2Packet
        {
            get
            {
                if (m_layer2 == null)
                    m_layer2 = new EthernetPacket(ref m_contents, 0, (uint)m_contents.Length);
                return m_layer2;
            }
        }

        public Layer3Packet Layer3Packet
        {
            get
            {
                if (m_layer3 == null)
                    m_layer3 = Layer2Packet.GetLayer3Packet();
                return m_layer3;
            }
        }

        public Layer4Packet Layer4Packet
        {
            get
            {
                if (m_layer4 == null && Layer3Packet != null)
                    m_layer4 = Layer3Packet.GetLayer4Packet();
                return m_layer4;
            }
        }

        /// <summary>
        /// Null without a session; otherwise the session decoder's view of this packet, in the
        /// direction this packet travels within its session.
        /// </summary>
        public Layer5Packet GetLayer5Packet()
        {
            if (m_session == null)
                return null;
            bool bUp = Layer3Packet.GetSrcAddress() == m_session.LocalAddress && Layer4Packet.GetSrcPort() == m_session.LocalPort;
            return m_session.GetProtocolDecoder().GetLayer5PacketFor(this, bUp ? Direction.UPSTREAM : Direction.DOWNSTREAM);
        }

        /// <summary>
        /// The topmost protocol: the session decoder's name, else the layer 4, 3 or 2 name.
        /// </summary>
        public string ProtocolName
        {
            get
            {
                string name = m_session == null ? null : m_session.GetProtocolDecoder().Name;
                if (name == null && Layer4Packet != null)
                    name = Layer4Packet.Name;
                if (name == null && Layer3Packet != null)
                    name = Layer3Packet.Name;
                return name ?? Layer2Packet.Name;
            }
        }
    }
}
