namespace LayerView
{
    /// <summary>
    /// Base class for all layer 3 OSI layers (e.g. IPv4, ARP).
    /// </summary>
    public abstract class Layer3Packet : Layer
    {
        /// <summary>
        /// Default constructor for use in protocol introspection.
        /// </summary>
        public Layer3Packet() { }

        public Layer3Packet(ref byte[] packet, uint nPos, uint nLen)
            : base(ref packet, nPos, nLen)
        {
        }

        /// <summary>
        /// The EtherType that announces this protocol in a layer 2 header.
        /// </summary>
        public abstract ushort EtherType { get; }

        public abstract string GetSrcAddress();

        public abstract string GetDstAddress();

        /// <summary>
        /// Gets the Layer 4 packet carried by this packet, or null when there is none.
        /// </summary>
        public abstract Layer4Packet GetLayer4Packet();

        public abstract uint GetDataLength();

        /// <summary>
        /// Formats a protocol address held in byAddr at nPos.
        /// </summary>
        public abstract string ToProtocolAddressString(byte[] byAddr, int nPos);
    }
}
