using LayerView.Protocols.L4;

namespace LayerView.Protocols.L4
{
    public class UDPSession : Session
    {
        public UDPSession(Sessions sessions, string localAddress, string remoteAddress, int nLocalPort, int nRemotePort)
            : base(sessions, localAddress, remoteAddress, nLocalPort, nRemotePort, "UDP")
        {
        }

        public override void AddPacket(Packet p, Direction dir)
        {
			// The base class records the packet before any UDP transfer is built.
			base.AddPacket(p, dir);
			
            Layer4Packet layer4 = p.Layer4Packet;
            // Each UDP datagram becomes its own transfer with one packet, since UDP has no stream
            // to join.
            if (layer4 is UDPPacket && layer4 != null)
            {
                SessionTransfer transfer = new SessionTransfer(this, dir);
                transfer.Packets.Add(p);
                m_transfers.Add(transfer);
            }
        }
    }
}
