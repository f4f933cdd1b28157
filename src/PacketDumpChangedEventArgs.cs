/*
 * Event payload that pairs the kind of change with the PacketDump concerned. AppPanel creates one
 * with NEW_DUMP_LOADED when swapping dumps and forwards the dump's own instances unchanged.
 */
using System;

namespace LayerView
{
	public class PacketDumpChangedEventArgs
        :   EventArgs
	{
        private PacketDumpEventType m_nEventType;
        private PacketDump          m_dump;

        public PacketDumpChangedEventArgs(
            PacketDumpEventType     nEventType,
            PacketDump              dump)
        {
            m_nEventType    = nEventType;
            m_dump          = dump;
        }

        public PacketDump PacketDump
        {
            get { return m_dump ; }
        }
        public PacketDumpEventType EventType
        {
            get { return m_nEventType; }
        }
    }
}
