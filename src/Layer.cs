using System;

namespace LayerView
{
    /// <summary>
    /// Base class for all OSI stack layers.
    /// </summary>
    public abstract class Layer : IPacketDataFieldSource
    {
        /// <summary>
        /// The bytes of the packet the layer belongs to.
        /// </summary>
        protected byte[] m_packet;

        /// <summary>
        /// The position of this layer in the packet.
        /// </summary>
        protected uint m_nPos = 0;

        /// <summary>
        /// Total length of this layer, in bytes.
        /// </summary>
        protected uint m_nLen = 0;

        private string m_error;             // any error encountered in parsing
        private string m_description;       // a description of this layer
        private PacketDataValue[] m_datavalues = null; // packet data field values from this layer

        /// <summary>
        /// Constructor which creates an empty layer. Used where reflection is used to create instances of layers.
        /// </summary>
        public Layer() { }

        /// <summary>
        /// Constructor which takes the rest of the packet and the beginning position of this layer within it.
        /// </summary>
        /// <param name="packet">the packet which this layer belongs to</param>
        /// <param name="nPos">the start of this layer in the packet</param>
        /// <param name="nLen">the end of this layer in the packet.</param>
        public Layer(ref byte[] packet, uint nPos, uint nLen)
        {
            // The packet array is shared by reference with the enclosing packet and every other
            // layer; nothing is copied, so offsets are always relative to the whole frame.
            m_packet = packet;
            m_nPos = nPos;
            m_nLen = nLen;
        }

        /// <summary>
        /// Gets or sets an error message. May be used to store errors arising when parsing the layer.
        /// </summary>
        public string Error
        {
            get { return m_error; }
            set { m_error = value; }
        }

        /// <summary>
        /// Gets or sets the description of the layer. If used for layer detail display, can be multi-line.
        /// </summary>
        public string Description
        {
            get { return GetDescription(); }
            set { m_description = value; }
        }

        private string GetDescription()
        {
            // Lazy parse: runs ParsePacket only once neither a description nor an error is set. If
            // parsing throws without setting either, it is retried on every read.
            if (m_description == null && m_error == null)
            {
                try
                {
                    // Exceptions are swallowed so that a malformed layer still displays; in that
                    // case the description stays null.
                    ParsePacket();
                }
                catch (Exception) { }
            }

            return m_description;
        }

        /// <summary>
        /// Returns the entire bytes of the packet the layer belongs to in an ANSI string.
        /// </summary>
        public string Text
        {
            // Reads from this layer's start to the end of the whole packet, so any following
            // layers' bytes are included.
            get { return LayerUtilities.ToString(GetBytesAt(0, (uint)(m_packet.Length - m_nPos))); }
        }

        /************************
         * PROTOCOL SUBCLASSING *
         ************************/

        /// <summary>
        /// Gets the name of theaprticular protocol (e.g. TCP, UDP, IP, ETHERNET).
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Gets total length of this layer and, where applicable, all its child layers.
        /// </summary>
        public virtual uint TotalLength { get { return m_nLen; } }

        /// <summary>
        /// Gets the length in bytes of the header part of this layer (if any).
        /// </summary>
        public virtual uint HeaderLength { get { return 0; } }

        /// <summary>
        /// Gets or sets the values for all the named fields in this layer's packet headers.
        /// </summary>
        public PacketDataValue[] DataValues
        {
            get { return GetDataValues(); }
            set { m_datavalues = value; }
        }

        private PacketDataValue[] GetDataValues()
        {
            // Shares the lazy-parse rule with GetDescription: one ParsePacket call is expected to
            // fill both the description and the data values.
            if (m_datavalues == null && m_error == null)
            {
                try
                {
                    ParsePacket();
                }
                catch (Exception ex) { System.Console.WriteLine(ex + "\r\n" + ex.StackTrace); }
            }

            return m_datavalues;
        }

        /// <summary>
        /// Gets all the data fields this particular layer decoder supports.
        /// </summary>
        /// <returns></returns>
        public abstract PacketDataField[] GetAllDataFields();

        /// <summary>
        /// Fill the given data structure with values for all the named fields which are contained in this layer packet header.
        /// </summary>
        /// <returns></returns>
        protected abstract bool ParsePacket();

        /// <summary>
        /// Utility function for subclasses. Gets a number at the identified position and length within the packet.
        /// </summary>
        /// <param name="nPos">start of the number</param>
        /// <param name="nBits">number of bits required</param>
        /// <returns>the number at nPos and of length nBits</returns>
        protected uint GetUIntAt(uint nPos, int nBits)
        {
            // Positions here are in bits while m_nPos is in bytes, so the layer start is scaled by
            // 8. For example, layer at byte 14 and nPos 4 reads from bit 116 of the packet.
            return LayerUtilities.GetUIntAt(m_packet, m_nPos * 8 + nPos, nBits);
        }

        /// <summary>
        /// Utility function for subclasses. Gets a number at the identified position and length within the packet.
        /// This version is for long (>32 bit) numbers.
        /// </summary>
        /// <param name="nPos">start of the number</param>
        /// <param name="nBits">number of bits required</param>
        /// <returns>the number at nPos and of length nBits</returns>
        protected ulong GetULongAt(uint nPos, uint nBits)
        {
            return LayerUtilities.GetULongAt(m_packet, m_nPos * 8 + nPos, nBits);
        }

        /// <summary>
        /// Utility function for subclasses. Gets array of raw bytes at a position and of a certain length in the packet.
        /// </summary>
        /// <param name="nPos">start position of the data in the packet</param>
        /// <param name="nBytes">length of the output array</param>
        /// <returns>an array of bytes of the requested length</returns>
        protected byte[] GetBytesAt(uint nPos, uint nBytes)
        {
            // Unlike GetUIntAt, positions here are in bytes, so m_nPos is added unscaled.
            return LayerUtilities.GetBytesAt(m_packet, m_nPos + nPos, nBytes);
        }

        /// <summary>
        /// Gets the position within an Ethernet L1 frame of the start of the header for this layer.
        /// </summary>
        public uint GetHeaderOffsetInL1Frame()
        {
            return m_nPos;
        }
    }
}
