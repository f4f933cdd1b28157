using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace LayerView.Tests
{
    /// <summary>
    /// The capture driver (its stand-in here) installed, listed, read and removed as the program does it.
    /// The installed state is shared by the test output folder, so each test puts back what it found.
    /// </summary>
    public class DriverTests : IDisposable
    {
        readonly bool m_wasInstalled;

        public DriverTests()
        {
            TestSupport.Start();
            m_wasInstalled = LayerViewDriverInstaller.IsDriverInstalled();
        }

        public void Dispose()
        {
            if (LayerViewDriverInstaller.IsDriverInstalled() != m_wasInstalled)
                Install(m_wasInstalled);
        }

        /// <summary>
        /// Runs the installer as DriverInstallDialog does and waits for it to finish successfully.
        /// </summary>
        static void Install(bool install)
        {
            LayerViewDriverInstaller installer = new LayerViewDriverInstaller();
            Assert.True(install ? installer.StartInstall() : installer.StartUninstall());
            for (int i = 0; i < 200 && !installer.Complete; i++)
                Thread.Sleep(50);
            Assert.True(installer.Complete && installer.Success);
        }

        static bool Contains(byte[] frame, byte[] part)
        {
            for (int i = 0; i + part.Length <= frame.Length; i++)
                if (frame.Skip(i).Take(part.Length).SequenceEqual(part))
                    return true;
            return false;
        }

        static void SendUdp(string address, byte[] payload)
        {
            using (UdpClient udp = new UdpClient { EnableBroadcast = true })
                udp.Send(payload, payload.Length, address, 9);
        }

        /// <summary>
        /// Handles as a shown main window has them, so the views Invoke from the capture thread.
        /// </summary>
        static void CreateHandles(Control control)
        {
            IntPtr handle = control.Handle;
            foreach (Control child in control.Controls)
                CreateHandles(child);
        }

        /// <summary>
        /// Runs the window's messages for up to rounds * 50 ms, until done.
        /// </summary>
        static void Pump(Func<bool> done, int rounds = 100)
        {
            for (int i = 0; i < rounds && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void InstallLetsTheDriverOpenAndListTheInterfaces()
        {
            Install(false);
            Install(true);
            Assert.True(LayerViewDriverInstaller.IsDriverInstalled());
            Assert.True(LayerViewDriverInstaller.StartDriver());

            LayerViewDriver driver = new LayerViewDriver();
            Assert.True(driver.OpenDriver());
            LayerViewDevice[] devices = driver.Devices;
            driver.CloseDriver();
            Assert.Contains(devices, d => d.DeviceName == "lo" && d.MACAddress == 0);
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces()
                     .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet))
                Assert.Contains(devices, d => d.DeviceName == nic.Name
                    && d.MACAddress == Convert.ToUInt64(nic.GetPhysicalAddress().ToString(), 16));
        }

        [Fact]
        public void ListeningOnLoopbackReadsASentDatagram()
        {
            Install(true);
            LayerViewDriver driver = new LayerViewDriver();
            Assert.True(driver.OpenDriver());
            int lo = Array.FindIndex(driver.Devices, d => d.DeviceName == "lo");
            Assert.True(driver.StartListening((uint)lo, LayerViewDriver.LAYERVIEW_PACKET_TYPE_NOT_PROMISCUOUS));

            // Larger than the first read's buffer, so the read is retried with the larger size.
            byte[] payload = Encoding.ASCII.GetBytes("loopback-" + Guid.NewGuid() + new string('x', 100));
            SendUdp("127.0.0.1", payload);
            bool found = false;
            for (int i = 0; i < 20 && !found; i++)
            {
                byte[][] frames;
                Assert.True(driver.ReadPackets(64, 65536, out frames));
                found = frames.Any(f => Contains(f, payload));
            }
            driver.CloseDriver();
            Assert.True(found);
        }

        [Fact]
        public void UninstallMakesTheDriverUnopenable()
        {
            Install(true);
            Install(false);
            Assert.False(LayerViewDriverInstaller.IsDriverInstalled());
            Assert.False(new LayerViewDriver().OpenDriver());
            Assert.False(LayerViewDriverInstaller.StartDriver());
        }

        [Fact]
        public void BeginTraceCapturesIntoThePanelUntilStop()
        {
            Install(true);
            AppForm form = TestSupport.NewAppForm();
            CreateHandles(form);
            AppPanel panel = TestSupport.Panel(form);
            ToolStripMenuItem stop = TestSupport.Control<ToolStripMenuItem>(form, "m_mTraceStopTrace");
            // The interface with the default route (eth0 here), where a broadcast goes out.
            string nic = NetworkInterface.GetAllNetworkInterfaces().First(n => n.GetIPProperties().GatewayAddresses
                .Any(g => g.Address.AddressFamily == AddressFamily.InterNetwork)).Name;
            TestSupport.WithModal(() => { panel.StartSniffing(PF_SOCKET.NON_PROMISCUOUS); return 0; }, dlg =>
            {
                ListBox list = TestSupport.Control<ListBox>(dlg, "m_interfaces");
                list.SelectedItem = list.Items.Cast<string>().First(s => s.StartsWith(nic + " ("));
                dlg.DialogResult = DialogResult.OK;
            });
            Assert.True(stop.Enabled);

            byte[] payload = Encoding.ASCII.GetBytes("broadcast-" + Guid.NewGuid());
            bool sending = true;
            Thread sender = new Thread(() => { while (sending) { SendUdp("255.255.255.255", payload); Thread.Sleep(5); } });
            sender.Start();
            try
            {
                Func<bool> captured = () => Enumerable.Range(1, (int)panel.PacketDump.GetMaximumPacketId())
                    .Any(id => Contains(panel.PacketDump.GetPacket((uint)id).Contents, payload));
                Pump(() => captured());
                Assert.True(captured());

                // Stopped while frames keep coming. A Stop that hangs (the capture thread waiting on
                // the window while the window waits on it) is interrupted after 10 s.
                Thread ui = Thread.CurrentThread;
                using (new System.Threading.Timer(_ => ui.Interrupt(), null, 10000, Timeout.Infinite))
                    panel.StopSniffing();
                Assert.False(stop.Enabled);
                uint count = panel.PacketDump.GetMaximumPacketId();
                Pump(() => false, 10);
                Assert.Equal(count, panel.PacketDump.GetMaximumPacketId());
            }
            finally
            {
                sending = false;
                sender.Join();
            }
            form.Dispose();
        }
    }
}
