/*
 * Session records one conversation's endpoints, layer 4 protocol, packets and transfers, and gets
 * a sequential id from a static counter. Each added packet is linked back to its session, and the
 * owning Sessions collection is told to invalidate drawing info for that id. The protocol decoder
 * is looked up once and cached. When no decoder matches, a new UnknownProtocolDecoder is returned
 * on each call, so the lookup runs again next time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LayerView
{
    public abstract class Session
    {
		protected int m_sessionId;
        /// <summary>
        /// Shared by every Session. It starts at 1 and only increments, so the first session gets
        /// id 1, the next gets 2, and so on.
        /// </summary>
        private static int g_nNextSessionId = 1;
        protected Layer5Decoder m_decoder;
        private Sessions m_sessions;

        private string m_localAddress;
        private string m_remoteAddress;
        private int m_nLocalPort;
        private int m_nRemotePort;
        private string m_l4Protocol;
        protected List<SessionTransfer> m_transfers = new List<SessionTransfer>();
        protected List<Packet> m_packets = new List<Packet>();

		public Session(Sessions sessions, string localAddress, string remoteAddress, int nLocalPort, int nRemotePort, string l4Protocol)
        {
            m_sessions = sessions;

            m_localAddress = localAddress;
            m_remoteAddress = remoteAddress;
            m_nLocalPort = nLocalPort;
            m_nRemotePort = nRemotePort;
            m_l4Protocol = l4Protocol;

            // The id is fixed at construction and read back through Id.
            m_sessionId = g_nNextSessionId++;
        }

		public int Id { get { return m_sessionId; } }
        public string LocalAddress { get { return m_localAddress; } }
        public string RemoteAddress { get { return m_remoteAddress; } }
        public int LocalPort { get { return m_nLocalPort; } }
        public int RemotePort { get { return m_nRemotePort; } }
        public string Layer4Protocol { get { return m_l4Protocol; } }
        /// <summary>
        /// False when the session has no owning Sessions, or that owner has no PacketDump.
        /// </summary>
        public bool PermitRDNS { get { return m_sessions != null && m_sessions.PacketDump != null && m_sessions.PacketDump.PermitRDNS; } }

        public virtual void AddPacket(Packet p, Direction dir)
        {
            m_packets.Add(p);
            // The back-reference lets a packet reach its session and, through it, the decoder.
            p.Session = this;

            InvalidateDrawInfo();
        }

        private void InvalidateDrawInfo()
        {
            // m_sessions must be non-null here; it is dereferenced without a check.
            m_sessions.InvalidateDrawInfo(m_sessionId);
        }

        public Layer5Decoder GetProtocolDecoder()
        {
            // The decoder is searched only while nothing is cached. A null result leaves the field
            // null, so a later call searches again.
            if (m_decoder == null)
            {
                m_decoder = Layer5Decoder.FindProtocolDecoder(this);
            }

            if (m_decoder != null)
                return m_decoder;

            // Default to unknown protocol
            return new UnknownProtocolDecoder(this);
        }

        public List<SessionTransfer> SessionTransfers
        {
            get { return m_transfers; }
        }
    }

    // This decoder makes an attempt to see if it contains a text pattern
    public class UnknownProtocolDecoder : Layer5Decoder
    {
        public UnknownProtocolDecoder(Session s)
            : base(s)
        {
        }

        public override string Name
        {
            // A null name marks the protocol as unidentified.
            get { return null; }
        }

        public override bool DecodeAsText
        {
            get { return true; }
        }

        public override Layer5Packet GetLayer5PacketFor(Packet p, Direction dir)
        {
            // Packets get the label "Unknown" as their protocol.
            return GetLayer5PacketFor(p, dir, "Unknown");
        }

        public override PacketDataField[] GetAllDataFields()
        {
            return new PacketDataField[0];
        }

        public override void Decode(byte[] by, int nStart, int nLen, Direction dir, out PacketDataField[] fields, out PacketDataValue[] values)
        {
            // No data fields
            fields = new PacketDataField[0];
            values = new PacketDataValue[0];
        }

        public override string GetDescription(byte[] by, int nStart, int nLen, Direction dir)
        {
            // Only the first line of the payload is shown. It reads from nStart, takes at most 50
            // of the nLen bytes, and stops at the first CR or LF.
            // For example, "GET / HTTP/1.1\r\n..." gives "GET / HTTP/1.1".
            int nMaxLength = by != null ? Math.Min(nLen, 50) : 0;

            if (by != null)
            {
                // When nLen is 0 the loop is skipped, and the empty range is checked by IsAscii.
                for (int i = 0; i < nMaxLength; i++)
                {
                    // The caller must keep nStart plus the scanned length inside by, since there
                    // is no bounds check.
                    if (by[nStart + i] == '\r' || by[nStart + i] == '\n')
                    {
                        nMaxLength = i;
                        break;
                    }
                }

                // Only the bytes before the line break are tested, so binary data after the first
                // line does not matter.
                bool bIsAscii = LayerUtilities.IsAscii(by, nStart, nMaxLength);

                if (bIsAscii)
                    return LayerUtilities.ToString(by, nStart, nMaxLength);
                else
                    return "<Binary Data>";
            }

            return "<No Data>";
        }

        public override bool IsValidSessionDecoder()
        {
            // This decoder accepts any session, which makes it the fallback.
            return true;
        }
    }
}
