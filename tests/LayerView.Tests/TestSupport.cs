using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LayerView.Tests
{
    /// <summary>
    /// Starts the program's shared parts as Boot.Main does, in the home of its own that
    /// test.runsettings gives the tests, and builds frames and PCAP files for the tests.
    /// </summary>
    static class TestSupport
    {
        static TestSupport()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            foreach (string dir in new[] { ".config", ".local", ".mono" })
                if (Directory.Exists(Path.Combine(home, dir)))
                    Directory.Delete(Path.Combine(home, dir), true);
            SetBoot("s_psettings", new PSettings());
            SetBoot("s_licenseKey", new LicenseKey("LV", 1,
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "lvkey.txt")));
            SetBoot("s_packetFilters", new PacketFilters());
            SetBoot("s_packetColours", new PacketColours());
            SetBoot("s_rdnsResolver", new RDNSResolver());
            SetBoot("s_autoUpdate", new AutoUpdate());
            Properties.Settings.Default.NameLookups = false;
        }

        public static void Start() { }

        public static void SetBoot(string field, object value)
        {
            typeof(Boot).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        /// <summary>
        /// A main window as Main builds it, not shown.
        /// </summary>
        public static AppForm NewAppForm()
        {
            AppForm form = new AppForm();
            SetBoot("s_appForm", form);
            return form;
        }

        public static AppPanel Panel(AppForm form)
        {
            return (AppPanel)typeof(AppForm).GetField("m_appPanel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Runs show, which opens a modal dialog, and hands the dialog to act once it is up.
        /// </summary>
        public static T WithModal<T>(Func<T> show, Action<Form> act)
        {
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible);
                if (f != null)
                {
                    timer.Stop();
                    act(f);
                }
            };
            timer.Start();
            try { return show(); }
            finally { timer.Dispose(); }
        }

        public static T Control<T>(Form form, string field)
        {
            return (T)form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        // ---- frames ----

        public static readonly byte[] MacA = { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55 };
        public static readonly byte[] MacB = { 0x66, 0x77, 0x88, 0x99, 0xAA, 0xBB };

        static byte[] Join(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        static byte[] U16(int n) { return new[] { (byte)(n >> 8), (byte)n }; }
        static byte[] U32(uint n) { return new[] { (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n }; }

        public static byte[] Ip(string s)
        {
            return s.Split('.').Select(byte.Parse).ToArray();
        }

        public static byte[] Ethernet(int type, byte[] payload)
        {
            return Join(MacB, MacA, U16(type), payload);
        }

        public static byte[] IPv4(string src, string dst, int protocol, byte[] payload)
        {
            return Ethernet(0x0800, Join(new byte[] { 0x45, 0 }, U16(20 + payload.Length), U16(1), U16(0),
                new byte[] { 64, (byte)protocol }, U16(0), Ip(src), Ip(dst), payload));
        }

        public static byte[] Tcp(string src, int sport, string dst, int dport, uint seq, uint ack, int flags, string data = "")
        {
            return IPv4(src, dst, 6, Join(U16(sport), U16(dport), U32(seq), U32(ack),
                new byte[] { 0x50, (byte)flags }, U16(8192), U16(0), U16(0), System.Text.Encoding.ASCII.GetBytes(data)));
        }

        public static byte[] Udp(string src, int sport, string dst, int dport, string data = "")
        {
            byte[] by = System.Text.Encoding.ASCII.GetBytes(data);
            return IPv4(src, dst, 17, Join(U16(sport), U16(dport), U16(8 + by.Length), U16(0), by));
        }

        public static byte[] Arp(string spa, string tpa)
        {
            return Ethernet(0x0806, Join(U16(1), U16(0x0800), new byte[] { 6, 4 }, U16(1), MacA, Ip(spa), new byte[6], Ip(tpa)));
        }

        // ---- PCAP ----

        /// <summary>
        /// Writes frames as a PCAP file in either byte order; frame i is stamped at time i seconds
        /// and i microseconds after 1e9 seconds.
        /// </summary>
        public static string WritePcap(bool bigEndian, params byte[][] frames)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pcap");
            List<byte> by = new List<byte>();
            Action<uint> u32 = n => by.AddRange(bigEndian ? U32(n) : Enumerable.Reverse(U32(n)).ToArray());
            Action<int> u16 = n => by.AddRange(bigEndian ? U16(n) : Enumerable.Reverse(U16(n)).ToArray());
            u32(0xA1B2C3D4); u16(2); u16(4); u32(0); u32(0); u32(65535); u32(1);
            for (int i = 0; i < frames.Length; i++)
            {
                u32((uint)(1000000000 + i)); u32((uint)i); u32((uint)frames[i].Length); u32((uint)frames[i].Length);
                by.AddRange(frames[i]);
            }
            File.WriteAllBytes(path, by.ToArray());
            return path;
        }
    }
}
