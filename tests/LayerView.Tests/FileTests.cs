using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LayerView.Protocols.L4;
using Xunit;

namespace LayerView.Tests
{
    public class FileTests
    {
        public FileTests() { TestSupport.Start(); }

        static object Value(Layer layer, string field)
        {
            return layer.DataValues.First(v => v.Field == field).Value;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void OpenDecodesEachLayer(bool bigEndian)
        {
            string path = TestSupport.WritePcap(bigEndian,
                TestSupport.Tcp("10.0.0.1", 4000, "10.0.0.2", 80, 100, 0, 0x02),
                TestSupport.Udp("10.0.0.1", 5000, "10.0.0.2", 9999, "hello"),
                TestSupport.Arp("10.0.0.1", "10.0.0.2"),
                TestSupport.IPv4("10.0.0.1", "10.0.0.2", 1, new byte[] { 8, 0, 0, 0, 0, 1, 0, 2, 97, 98, 99, 100 }),
                TestSupport.IPv4("10.0.0.1", "224.0.0.1", 2, new byte[] { 0x11, 100, 0, 0, 0, 0, 0, 0 }),
                // An IGMPv3 report with one group record, and a TCP ACK with a SACK block 1000-2000.
                TestSupport.IPv4("10.0.0.1", "224.0.0.22", 2, new byte[] { 0x22, 0, 0, 0, 0, 0, 0, 1, 4, 0, 0, 0, 239, 1, 2, 3 }),
                TestSupport.IPv4("10.0.0.1", "10.0.0.2", 6, new byte[] { 0x0F, 0xA0, 0, 80, 0, 0, 0, 1, 0, 0, 0, 1, 0x80, 0x10, 0x20, 0, 0, 0, 0, 0,
                    1, 1, 5, 10, 0, 0, 0x03, 0xE8, 0, 0, 0x07, 0xD0 }));
            AppForm form = TestSupport.NewAppForm();
            form.LoadFile(path);

            PacketDump dump = TestSupport.Panel(form).PacketDump;
            Assert.Equal(7u, dump.GetMaximumPacketId());
            Packet tcp = dump.GetPacket(1), udp = dump.GetPacket(2), arp = dump.GetPacket(3);
            Assert.Equal("Ethernet", tcp.Layer2Packet.Name);
            Assert.Equal("00-11-22-33-44-55", Value(tcp.Layer2Packet, "srcmac"));
            Assert.Equal("10.0.0.1", Value(tcp.Layer3Packet, "srcip"));
            Assert.Equal("TCP", tcp.Layer4Packet.Name);
            Assert.Equal(80u, Value(tcp.Layer4Packet, "dstport"));
            Assert.Equal("UDP", udp.Layer4Packet.Name);
            Assert.Equal("hello", System.Text.Encoding.ASCII.GetString(udp.Layer4Packet.GetData()));
            Assert.Equal("ARP", arp.Layer3Packet.Name);
            Assert.Equal("10.0.0.2", arp.Layer3Packet.GetDstAddress());
            Assert.Null(arp.Layer4Packet);
            Assert.Equal("ICMP", dump.GetPacket(4).Layer4Packet.Name);
            Assert.Equal("abcd", System.Text.Encoding.ASCII.GetString(dump.GetPacket(4).Layer4Packet.GetData()));
            Assert.Equal("IGMP", dump.GetPacket(5).Layer4Packet.Name);
            Layer igmp = dump.GetPacket(6).Layer4Packet;
            Assert.Equal((34 + 8) * 8, igmp.DataValues.First(v => v.Field == "group.type").BitFrom);
            Assert.Equal((34 + 10) * 8, igmp.DataValues.First(v => v.Field == "group.numsources").BitFrom);
            Assert.Equal("239.1.2.3", Value(igmp, "group.mcaddr"));
            uint[][] sack = ((TCPPacket)dump.GetPacket(7).Layer4Packet).GetSackRanges();
            Assert.Equal(new[] { new uint[] { 1000 }, new uint[] { 2000 } }, sack);
            Assert.Equal(new DateTime(2001, 9, 9, 1, 46, 41, DateTimeKind.Utc).AddTicks(10).ToLocalTime().Ticks, dump.GetPacket(2).MsTime);
            Assert.Equal("LayerView - " + Path.GetFileName(path), form.Text);
        }

        [Fact]
        public void OpenReadsAFileThatAnotherReaderHolds()
        {
            // A reader that lets no one write refuses read-write access, as a read-only file does.
            string path = TestSupport.WritePcap(false, TestSupport.Udp("10.0.0.1", 1, "10.0.0.2", 2));
            AppForm form = TestSupport.NewAppForm();
            using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                form.LoadFile(path);
            Assert.Equal(1u, TestSupport.Panel(form).PacketDump.GetMaximumPacketId());
        }

        static uint[] Rows(AppPanel panel)
        {
            ListView list = (ListView)typeof(LowLevelPanel).GetField("m_lowLevel", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(panel.LowLevelPanel);
            return list.Items.Cast<ListViewItem>().Select(i => (uint)i.Tag).ToArray();
        }

        [Fact]
        public void TheListDropsTheRowsOfPacketsTheDumpDrops()
        {
            AppPanel panel = TestSupport.Panel(TestSupport.NewAppForm());
            PacketDump dump = new PacketDump(null) { PermitRDNS = false };
            dump.SetPacketDumpSize(2);
            panel.SetPacketDump(dump);
            for (int i = 0; i < 3; i++)
                dump.AddPacket(new Packet(dump, TestSupport.Udp("10.0.0.1", 1, "10.0.0.2", 2), 0));
            Assert.Equal(new uint[] { 2, 3 }, Rows(panel));
        }

        [Fact]
        public void TheListFillsWithoutTheColourAndNameServices()
        {
            PacketColours colours = Boot.PacketColours;
            RDNSResolver resolver = Boot.RDNSResolver;
            TestSupport.SetBoot("s_packetColours", null);
            TestSupport.SetBoot("s_rdnsResolver", null);
            try
            {
                AppPanel panel = TestSupport.Panel(TestSupport.NewAppForm());
                string path = TestSupport.WritePcap(false, TestSupport.Udp("10.0.0.1", 1, "10.0.0.2", 2), TestSupport.Arp("10.0.0.1", "10.0.0.2"));
                panel.SetPacketDump(new PCAPFile(path).ReadFile(true));
                Assert.Equal(new uint[] { 1, 2 }, Rows(panel));
            }
            finally
            {
                TestSupport.SetBoot("s_packetColours", colours);
                TestSupport.SetBoot("s_rdnsResolver", resolver);
            }
        }

        [Fact]
        public void OpenRefusesAFileThatIsNotPcap()
        {
            AppForm form = TestSupport.NewAppForm();
            form.LoadFile(TestSupport.WritePcap(false, TestSupport.Udp("10.0.0.1", 1, "10.0.0.2", 2)));
            PacketDump shown = TestSupport.Panel(form).PacketDump;
            string text = Path.GetTempFileName();
            File.WriteAllText(text, "not a capture");
            form.LoadFile(text);
            Assert.Same(shown, TestSupport.Panel(form).PacketDump);
        }

        [Fact]
        public void SaveWritesFramesAndTimesThatReadBack()
        {
            byte[][] frames = { TestSupport.Udp("10.0.0.1", 1, "10.0.0.2", 2, "x"), TestSupport.Arp("10.0.0.3", "10.0.0.4") };
            AppForm form = TestSupport.NewAppForm();
            form.LoadFile(TestSupport.WritePcap(true, frames));
            string saved = Path.GetTempFileName();
            Assert.True(new PCAPFile(saved).SaveFile(TestSupport.Panel(form).PacketDump));

            PacketDump back = new PCAPFile(saved).ReadFile(false);
            Assert.Equal(2u, back.GetMaximumPacketId());
            for (uint i = 1; i <= 2; i++)
            {
                Assert.Equal(frames[i - 1], back.GetPacket(i).Contents);
                Assert.Equal(TestSupport.Panel(form).PacketDump.GetPacket(i).Time, back.GetPacket(i).Time);
            }
        }

        [Fact]
        public void NewGivesAnEmptyDump()
        {
            AppForm form = TestSupport.NewAppForm();
            form.LoadFile(TestSupport.WritePcap(false, TestSupport.Udp("10.0.0.1", 1, "10.0.0.2", 2)));
            TestSupport.Panel(form).DoFileNew();
            Assert.Equal(0u, TestSupport.Panel(form).PacketDump.GetMaximumPacketId());
            Assert.Equal("LayerView", form.Text);
        }
    }
}
