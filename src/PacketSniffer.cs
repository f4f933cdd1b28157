using System;
using System.Threading;
using System.Windows.Forms;

namespace LayerView
{
    /// <summary>
    /// Captures frames from the LayerView driver on a background thread into the panel's packet
    /// dump.
    /// </summary>
    public class PacketSniffer
    {
        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private AppPanel m_appPanel;
        private LayerViewDriver m_driver;
        private Thread m_thread;
        private volatile bool m_bRunning;

        public PacketSniffer(AppPanel appPanel)
        {
            m_appPanel = appPanel;
        }

        /// <summary>
        /// Opens the driver on the device with the given MAC address and starts reading. A driver
        /// that will not open or listen is reported and nothing starts.
        /// </summary>
        public void Start(ulong mac, uint packetFilter)
        {
            Stop();
            LayerViewDriver driver = new LayerViewDriver();
            LayerViewDevice[] devices = driver.OpenDriver() ? driver.Devices : null;
            int nIndex = devices == null ? -1 : Array.FindIndex(devices, d => d.MACAddress == mac);
            if (nIndex < 0 || !driver.StartListening((uint)nIndex, packetFilter))
            {
                driver.CloseDriver();
                MessageBox.Show("The capture could not be started on the chosen interface.", Boot.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            m_driver = driver;
            m_bRunning = true;
            m_thread = new Thread(Run);
            m_thread.IsBackground = true;
            m_thread.Start();
            m_appPanel.SetSniffing(true);
        }

        /// <summary>
        /// Stops the capture and closes the driver; does nothing when idle.
        /// </summary>
        public void Stop()
        {
            if (m_thread == null)
                return;
            Thread thread = m_thread;
            m_thread = null;
            m_bRunning = false;
            // The capture thread may be waiting in Invoke for this (UI) thread to update the views,
            // so messages keep running until it ends.
            while (!thread.Join(20))
                Application.DoEvents();
            m_driver.CloseDriver();
            m_driver = null;
            m_appPanel.SetSniffing(false);
        }

        private void Run()
        {
            while (m_bRunning)
            {
                byte[][] frames;
                if (!m_driver.ReadPackets(65536, 4 * 1024 * 1024, out frames))
                {
                    Thread.Sleep(100);
                    continue;
                }
                PacketDump dump = m_appPanel.PacketDump;
                foreach (byte[] frame in frames)
                {
                    ulong time = (ulong)(DateTime.UtcNow - EPOCH).Ticks / 10;
                    dump.AddPacket(new Packet(dump, frame, time));
                }
            }
        }
    }
}
