using System;
using System.Threading;
using LayerView.Protocols.L3;

namespace LayerView
{
    /// <summary>
    /// Packets live in a ring buffer indexed by packet ID: ID n is stored at slot (n - 1) modulo
    /// the array length, so once the buffer wraps the oldest packets are overwritten.
    /// </summary>
    public class PacketDump
    {
        /// <summary>
        /// Fired when one or more packets are added to the packet dump.
        /// </summary>
        public event EventHandler<PacketDumpChangedEventArgs> PacketDumpChanged;

        /// <summary>
        /// IDs start at 1, so 0 can never be a valid packet ID.
        /// </summary>
        private uint m_nNextId = 1;

        private uint m_nPackets;

        /// <summary>
        /// The oldest ID still held. It advances by one for each packet added after the buffer is
        /// full.
        /// </summary>
        private uint m_nLowestPacketId;

        private uint m_nLowestPacketIdIdx;

        private object m_idLock = new object();

        /// <summary>
        /// An array containing packets.
        /// </summary>
        private Packet[] m_packets = new Packet[0];

        /// <summary>
        /// Lock for DoFilterPackets.
        /// </summary>
        private object m_filterLock = new object();

        /// <summary>
        /// Sessions database.
        /// </summary>
        private Sessions m_sessions;

        /// <summary>
        /// The packet filter.
        /// </summary>
        private PacketFilter m_filter;

        /// <summary>
        /// Filter thread.
        /// </summary>
        private Thread m_filterThread;

        /// <summary>
        /// If true, the packet filtering thread runs.
        /// </summary>
        private bool m_bRunFilterThread;

        /// <summary>
        /// The AppPanel that the packet dump is in.  Needed for rebuilding.
        /// </summary>
        private AppPanel m_appPanel;

        /// <summary>
        /// If true, then resolving addresses to hostnames is permitted.
        /// </summary>
        private bool m_bPermitRDNS;

        /// <summary>
        /// Constructor for PacketDump.
        /// </summary>
        public PacketDump(AppPanel parent)
        {
            // The buffer size is set here, so the ring starts empty with its first ID at 1.
            m_nLowestPacketId = 1;
            m_nLowestPacketIdIdx = 0;
            SetPacketDumpSize(65536);
            m_sessions = new Sessions(this);
            m_appPanel = parent;
            m_bPermitRDNS = true;
        }

        public bool PermitRDNS
        {
            get { return m_bPermitRDNS; }
            set { m_bPermitRDNS = value; }
        }

        public Sessions Sessions
        {
            get { return m_sessions; }
        }

        /// <summary>
        /// Gets the AppPanel that this PacketDump is attached to.
        /// </summary>
        public AppPanel AppPanel
        {
            get { return m_appPanel; }
            set { m_appPanel = value; }
        }

        /// <summary>
        /// Returns the next packet ID number.
        /// </summary>
        public uint GetNextPacketId()
        {
            lock (m_idLock)
            {
                // The lock makes the read and the increment one step, so two capture threads never
                // get the same ID.
                return m_nNextId++;
            }
        }

        /// <summary>
        /// Sets the packet filter.
        /// </summary>
        private void SetFilter(PacketFilter filter)
        {
            // The filter is only replaced and packets only re-filtered when the new filter
            // differs, so setting an equal filter does no work.
            if ((m_filter != null && !m_filter.Equals(filter)) ||
                (m_filter == null && filter != null))
            {
                m_filter = filter;
                FilterPackets();
            }
        }

        /// <summary>
        /// Gets/sets the packet filter.
        /// </summary>
        public PacketFilter Filter
        {
            get { return m_filter; }
            set { SetFilter(value); }
        }

        /// <summary>
        /// Re-filters all packets.
        /// </summary>
        private void FilterPackets()
        {
            lock (m_filterLock)
            {
                // Clearing the flag makes a running filter pass stop early. The join then waits up
                // to five seconds for it before a fresh pass starts over the whole buffer.
                m_bRunFilterThread = false;
                try
                {
                    // The first time through, the thread field is still null, and when a pass has
                    // ended it is set back to null. The catch absorbs the exception the null
                    // causes.
                    m_filterThread.Join(5000);
                }
                catch (Exception) { }
                m_bRunFilterThread = true;
                m_filterThread = new Thread(DoFilterPacketsThread);
                m_filterThread.Start();
            }
        }

        private void DoFilterPacketsThread()
        {
            try
            {
                // Stops at the smaller of the count and the capacity. Once the buffer has wrapped,
                // every slot is filled and the count is larger than the array.
                for (int i = 0; m_bRunFilterThread && i < Math.Min(m_nPackets, m_packets.Length); i++)
                {
                    m_packets[i].MatchesFilter = m_filter == null || m_filter.MatchesPacket(m_packets[i]);
                }
                if (m_appPanel != null)
                {
                    m_appPanel.RebuildData();
                }
            }
            finally
            {
                // Clears the field when the pass ends, so the next re-filter finds no thread left
                // to join; a newer pass started meanwhile keeps its own reference.
                if (m_filterThread == Thread.CurrentThread)
                    m_filterThread = null;
            }
        }

        /// <summary>
        /// Sets the number of packets in the packet dump.
        /// </summary>
        public void SetPacketDumpSize(int sz)
        {
            // Existing packets are dropped. The count and lowest-ID fields are not reset here.
            m_packets = new Packet[sz];
        }

        /// <summary>
        /// Returns the minimum valid packet ID in the dump.
        /// </summary>
        public uint GetMinimumPacketId()
        {
            return m_nLowestPacketId;
        }

        /// <summary>
        /// Returns the maximum valid packet ID in the dump.
        /// </summary>
        public uint GetMaximumPacketId()
        {
            if (m_nPackets <= 0)
            {
                return 0;
            }
            // This is the count of packets ever added, which is the ID of the newest packet
            // because IDs start at 1.
            return m_nPackets;
        }

        /// <summary>
        /// Adds packets to the packet dump.
        /// </summary>
        public void AddPacket(Packet p)
        {
            // The match result is stored on the packet once, so display code can read it without
            // running the filter again.
            p.MatchesFilter = m_filter == null || m_filter.MatchesPacket(p);

            if (p.Layer3Packet is IPv4Packet)
            {
                Layer3Packet l3 = p.Layer3Packet;
                string srcAddress = l3 == null ? null : l3.GetSrcAddress();
                string dstAddress = l3 == null ? null : l3.GetDstAddress();

                // Host names are only looked up for IPv4 packets, and only when lookups are
                // allowed and the resolver exists. The result is not used here.
                if (srcAddress != null && m_bPermitRDNS && Boot.RDNSResolver != null)
                {
                    Boot.RDNSResolver.GetHostName(srcAddress);
                }
                if (dstAddress != null && m_bPermitRDNS && Boot.RDNSResolver != null)
                {
                    Boot.RDNSResolver.GetHostName(dstAddress);
                }
            }

            lock (m_packets)
            {
                m_nPackets++;
                // Once the count passes the capacity, the next slot holds the oldest packet. The
                // minimum valid ID moves up to skip it.
                if (m_nPackets > m_packets.Length)
                {
                    m_nLowestPacketId++;
                    m_nLowestPacketIdIdx = (m_nLowestPacketIdIdx + 1) % (uint)m_packets.Length;
                }
                // Example: with 65536 slots, packet 65537 goes into slot 0 and replaces packet 1.
                m_packets[(m_nPackets - 1) % m_packets.Length] = p;
                p.PacketDump = this;
            }

            if (PacketDumpChanged != null)
            {
                PacketDumpChanged(this, new PacketDumpChangedEventArgs(PacketDumpEventType.ADDED_PACKETS, this));
            }

            m_sessions.AddPacket(p);
        }

        /// <summary>
        /// Gets a packet from the dump by it's ID.
        /// </summary>
        public Packet GetPacket(uint id)
        {
            lock (m_packets)
            {
                // IDs older than the lowest still held have been overwritten, and IDs above the
                // count have not been added yet. Both give null.
                if ((id <= m_nPackets) && (id >= m_nLowestPacketId))
                {
                    return m_packets[(id - 1) % m_packets.Length];
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
