namespace LayerView.Protocols.L4
{
    public class TCPSession : Session
    {
        public TCPSession(Sessions sessions, string localAddress, string remoteAddress, int nLocalPort, int nRemotePort)
            : base(sessions, localAddress, remoteAddress, nLocalPort, nRemotePort, "TCP")
        {
        }

        /// <summary>
        /// Segments with payload join the current transfer while the direction stays the same and
        /// start a new one when it changes. A segment whose sequence range is already held by the
        /// latest transfer of its direction is a retransmission and is left out.
        /// </summary>
        public override void AddPacket(Packet p, Direction dir)
        {
            base.AddPacket(p, dir);

            TCPPacket tcp = p.Layer4Packet as TCPPacket;
            if (tcp == null)
                return;
            if ((tcp.Flags & TCPPacket.FLAGS_ACK) != 0)
            {
                TCPSessionTransfer acked = LastTransfer(dir == Direction.UPSTREAM ? Direction.DOWNSTREAM : Direction.UPSTREAM);
                if (acked != null)
                    acked.LastAck = (int)tcp.Acknowledgement;
            }
            byte[] data = tcp.GetData();
            if (data == null || data.Length == 0)
                return;

            long lSeq = tcp.Sequence;
            long lEnd = lSeq + data.Length - 1;
            TCPSessionTransfer same = LastTransfer(dir);
            if (same != null && lSeq >= same.MinSeq && lEnd <= same.MaxSeq)
                return;

            TCPSessionTransfer transfer = m_transfers.Count == 0 ? null : m_transfers[m_transfers.Count - 1] as TCPSessionTransfer;
            if (transfer == null || transfer.Direction != dir)
            {
                transfer = new TCPSessionTransfer(this, dir, lSeq);
                m_transfers.Add(transfer);
            }
            transfer.Packets.Add(p);
            if (lEnd > transfer.MaxSeq)
                transfer.MaxSeq = lEnd;
        }

        private TCPSessionTransfer LastTransfer(Direction dir)
        {
            for (int i = m_transfers.Count - 1; i >= 0; i--)
            {
                if (m_transfers[i].Direction == dir)
                    return m_transfers[i] as TCPSessionTransfer;
            }
            return null;
        }
    }
}
