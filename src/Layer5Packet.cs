/*
 * Represents the session-layer slice of a captured packet buffer and hands its bytes to a supplied
 * Layer5Decoder. GetAllDataFields decodes only to get the field list, with undefined direction,
 * and reports any decoding error by printing it and returning null. ParsePacket decodes with the
 * packet's own direction and stores the resulting values in DataValues; unlike GetAllDataFields,
 * it lets decoder exceptions propagate.
 */
using System;
using LayerView.Protocols.L5;

namespace LayerView
{
    public class Layer5Packet : Layer
    {
        private string m_name;
        private Direction m_direction;
        /// <summary>
        /// Shared by both decoding paths; the name, direction and decoder are set once at
        /// construction and never reassigned.
        /// </summary>
        private Layer5Decoder m_decoder;

        public Layer5Packet(
            ref byte[] packet,
            uint nPos,
            uint nLen,
            Direction dir,
            string name,
            Layer5Decoder decoder)
            : base(ref packet, nPos, nLen)
        {
            m_name = name;
            m_direction = dir;
            m_decoder = decoder;
        }

        public override string Name
        {
            get
            {
                return m_name;
            }
        }

        public Direction Direction
        {
            get
            {
                return m_direction;
            }
        }

        public override PacketDataField[] GetAllDataFields()
        {
            try
            {
                if (m_packet == null)
                {
                    // A packet with no buffer yields an empty field list here, whereas ParsePacket
                    // reports false for the same case.
                    return new PacketDataField[0];
                }
                PacketDataField[] fields;
                PacketDataValue[] values;
                // Only the field list is needed here, so direction is left undefined. The data
                // runs from m_nPos for the stored length, or to the end of a shorter buffer.
                m_decoder.Decode(m_packet, (int)m_nPos, (int)Math.Min(m_nLen, (uint)m_packet.Length - m_nPos), LayerView.Direction.UNDEFINED, out fields, out values);
                return fields;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error parsing packet: " + e.Message);
                Console.WriteLine(e.StackTrace);
                return null;
            }
        }

        protected override bool ParsePacket()
        {
            if (m_packet == null)
            {
                return false;
            }
            PacketDataField[] fields;
            PacketDataValue[] values;
            // For example, with a 1000-byte buffer, m_nPos 54 and m_nLen 1500, the decoder is
            // given 946 bytes starting at offset 54.
            m_decoder.Decode(m_packet, (int)m_nPos, (int)Math.Min(m_nLen, (uint)m_packet.Length - m_nPos), this.Direction, out fields, out values);
            this.DataValues = values;
            return true;
        }

    }
}
