namespace LayerView
{
    /// <summary>
    /// Base class for all layer 2 OSI layers (E.g. the Layer 2 protocol). Provides protocol introspection.
    /// </summary>
    public abstract class Layer2Packet : Layer
    {
        /// <summary>
        /// Checks that the packet header is valid.
        /// </summary>
        /// <returns>true is the header checks pass.</returns>
        public abstract bool IsOK();

        /// <summary>
        /// Gets the source address in the packet header.
        /// </summary>
        /// <returns>a string representing the source address</returns>
        public abstract string GetSrcAddress();

        /// <summary>
        /// Gets the destination address in the packet header.
        /// </summary>
        /// <returns>a string representing the destination address</returns>
        public abstract string GetDstAddress();
 
        /// <summary>
        /// Gets the Layer 3 packet that is encapsulated within this Layer 2 packet.
        /// </summary>
        /// <returns>a Layer 3 packet, or null if there is insufficient data in the packet.</returns>
        public abstract Layer3Packet GetLayer3Packet();

        /// <summary>
        /// Default constructor for use in protocol introspection.
        /// </summary>
        protected Layer2Packet() { }

        /// <summary>
        /// Constructor for normal use. Sets the actual layer packet data and position.
        /// </summary>
        /// <param name="packet"></param>
        /// <param name="nPos"></param>
        protected Layer2Packet(ref byte[] packet, uint nPos, uint nLen)
            : base(ref packet, nPos, nLen)
        {
        }
    }
}
