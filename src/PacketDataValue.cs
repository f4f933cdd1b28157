using System;

namespace LayerView
{
    /// <summary>
    /// The value of one PacketDataField in a specific packet, with the bits it occupies in the
    /// frame (-1 when it has no position).
    /// </summary>
    public class PacketDataValue
    {
        private string m_field;
        private object m_value;
        private int m_nBitFrom;
        private int m_nBitLen;
        private uint[] m_iterationIds;
        private string m_displayValue;

        public PacketDataValue(string field, object value, int nBitFrom, int nBitLen)
            : this(field, value, nBitFrom, nBitLen, null, null)
        {
        }

        public PacketDataValue(string field, object value, int nBitFrom, int nBitLen, uint[] iterationIds)
            : this(field, value, nBitFrom, nBitLen, iterationIds, null)
        {
        }

        public PacketDataValue(string field, object value, int nBitFrom, int nBitLen, string displayValue)
            : this(field, value, nBitFrom, nBitLen, null, displayValue)
        {
        }

        public PacketDataValue(string field, object value, int nBitFrom, int nBitLen, uint[] iterationIds, string displayValue)
        {
            m_field = field;
            m_value = value;
            m_nBitFrom = nBitFrom;
            m_nBitLen = nBitLen;
            m_iterationIds = iterationIds ?? new uint[0];
            m_displayValue = displayValue;
        }

        public string Field { get { return m_field; } }
        public object Value { get { return m_value; } }
        public uint[] IterationIds { get { return m_iterationIds; } }
        public int BitFrom { get { return m_nBitFrom; } }
        public int BitLen { get { return m_nBitLen; } }

        /// <summary>
        /// The given display text, else the value as text; a byte array shows as hex.
        /// </summary>
        public string DisplayValue
        {
            get
            {
                if (m_displayValue != null)
                    return m_displayValue;
                byte[] by = m_value as byte[];
                if (by != null)
                    return BitConverter.ToString(by).Replace("-", " ");
                return m_value == null ? "" : m_value.ToString();
            }
        }
    }
}
