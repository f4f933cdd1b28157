using System;
using System.Collections.Generic;
using System.IO;

namespace LayerView
{
    /// <summary>
    /// A run of packets sent in one direction within a session.
    /// </summary>
    public class SessionTransfer
    {
        private Session m_session;
        private Direction m_direction;
        private List<Packet> m_packets = new List<Packet>();

        public SessionTransfer(Session session, Direction dir)
        {
            m_session = session;
            m_direction = dir;
        }

        public Session Session { get { return m_session; } }
        public Direction Direction { get { return m_direction; } }

        /// <summary>
        /// The live list of packets in this transfer.
        /// </summary>
        public List<Packet> Packets { get { return m_packets; } }

        /// <summary>
        /// The layer 4 payloads of the packets joined in order; empty when there are none.
        /// </summary>
        public byte[] GetData()
        {
            MemoryStream ms = new MemoryStream();
            foreach (Packet p in m_packets)
            {
                byte[] by = p.Layer4Packet == null ? null : p.Layer4Packet.GetData();
                if (by != null)
                    ms.Write(by, 0, by.Length);
            }
            return ms.ToArray();
        }
    }
}
