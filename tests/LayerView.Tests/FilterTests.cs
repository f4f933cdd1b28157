using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace LayerView.Tests
{
    public class FilterTests
    {
        public FilterTests() { TestSupport.Start(); }

        // 1-2: one TCP session both ways (1 has seq 4000000000); 3: UDP to 10.0.0.3:53; 4: ARP;
        // 5: TCP, same hosts, other port; 6: UDP with session 1's addresses and ports.
        static AppPanel Load()
        {
            AppForm form = TestSupport.NewAppForm();
            form.LoadFile(TestSupport.WritePcap(false,
                TestSupport.Tcp("10.0.0.1", 4000, "10.0.0.2", 80, 4000000000, 0, 0x02),
                TestSupport.Tcp("10.0.0.2", 80, "10.0.0.1", 4000, 7, 4000000001, 0x12),
                TestSupport.Udp("10.0.0.1", 5000, "10.0.0.3", 53, "q"),
                TestSupport.Arp("10.0.0.1", "10.0.0.2"),
                TestSupport.Tcp("10.0.0.1", 4001, "10.0.0.2", 80, 1, 0, 0x02),
                TestSupport.Udp("10.0.0.1", 4000, "10.0.0.2", 80)));
            return TestSupport.Panel(form);
        }

        static IEnumerable<Packet> Packets(PacketDump dump)
        {
            return Enumerable.Range(1, (int)dump.GetMaximumPacketId()).Select(i => dump.GetPacket((uint)i));
        }

        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>
        /// Ids of the packets the dump marks as matching once its filter thread is done.
        /// </summary>
        static string Shown(AppPanel panel)
        {
            Thread t;
            while ((t = Field<Thread>(panel.PacketDump, "m_filterThread")) != null && t.IsAlive)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return string.Join(",", Packets(panel.PacketDump).Where(p => p.MatchesFilter).Select(p => p.Id));
        }

        static string Matching(string expression)
        {
            PacketFilter filter = new PacketFilter(expression);
            return string.Join(",", Packets(Load().PacketDump).Where(filter.MatchesPacket).Select(p => p.Id));
        }

        [Fact]
        public void TypedExpressionsSelectPacketsAndAMalformedOneNone()
        {
            AppPanel panel = Load();
            panel.SetFilter(new PacketFilter("ARP || (!udp && !(tcp.dstport=80))"));
            Assert.Equal("2,4", Shown(panel));
            panel.SetFilter(new PacketFilter("udp and ipv4.dstip=10.0.0.3 or tcp.srcport=80"));
            Assert.Equal("2,3", Shown(panel));
            panel.SetFilter(new PacketFilter("tcp && (udp"));
            Assert.Equal("", Shown(panel));
        }

        [Fact]
        public void ShowOnlyThisSessionSelectsItsPacketsBothWays()
        {
            AppPanel panel = Load();
            panel.FilterSession(panel.PacketDump.GetPacket(2).Session, true);
            Assert.Equal("1,2", Shown(panel));
        }

        [Fact]
        public void FilterOutThisSessionAndsOntoTheCurrentFilter()
        {
            AppPanel panel = Load();
            Session s = panel.PacketDump.GetPacket(1).Session;
            panel.FilterSession(s, false);
            Assert.Equal("3,4,5,6", Shown(panel));
            panel.SetFilter(new PacketFilter("tcp || arp"));
            panel.FilterSession(s, false);
            Assert.Equal("4,5", Shown(panel));
        }

        static void SaveAs(FilterRuleDialog dialog, string name, bool ok, List<bool> okEnabled = null)
        {
            TestSupport.WithModal<object>(
                () => typeof(FilterRuleDialog).GetMethod("OnSave", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(dialog, new object[] { null, null }),
                f =>
                {
                    TestSupport.Control<TextBox>(f, "m_name").Text = name;
                    okEnabled?.Add(TestSupport.Control<Button>(f, "m_ok").Enabled);
                    f.DialogResult = ok ? DialogResult.OK : DialogResult.Cancel;
                });
        }

        static FilterRuleDialog NewFilterDialog()
        {
            Properties.Settings.Default.Filters = null;
            TestSupport.SetBoot("s_packetFilters", new PacketFilters());
            TestSupport.NewAppForm();
            return new FilterRuleDialog();
        }

        [Fact]
        public void ANamedFilterSavedTwiceKeepsOneAndLoadsBack()
        {
            FilterRuleDialog dialog = NewFilterDialog();
            dialog.FilterText = "tcp.dstport=80";
            SaveAs(dialog, "Web=1\\", true);
            dialog.FilterText = "tcp.dstport=8080";
            SaveAs(dialog, " web=1\\ ", true);
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Reload();

            PacketFilter[] loaded = new PacketFilters().GetPacketFiltersArray();
            Assert.Single(loaded);
            Assert.Equal("web=1\\", loaded[0].FilterName);
            Assert.Equal("tcp.dstport=8080", loaded[0].FilterExpression);
        }

        [Fact]
        public void ABlankFilterNameCannotBeSaved()
        {
            FilterRuleDialog dialog = NewFilterDialog();
            dialog.FilterText = "udp";
            List<bool> okEnabled = new List<bool>();
            SaveAs(dialog, "   ", false, okEnabled);
            Assert.Equal(new[] { false }, okEnabled);
            Assert.Empty(Boot.PacketFilters.GetPacketFiltersArray());
        }

        [Fact]
        public void AUdpFieldPickedInTheBuilderJoinsTheRule()
        {
            FilterRuleDialog dialog = NewFilterDialog();
            dialog.FilterText = "tcp";
            TreeView fields = Field<TreeView>(dialog, "m_fields");
            fields.SelectedNode = fields.Nodes.Cast<TreeNode>().Single(n => n.Text == "UDP").Nodes.Cast<TreeNode>().Single(n => n.Text == "Dst Port");
            Field<ComboBox>(dialog, "m_operator").SelectedIndex = 0;
            Field<TextBox>(dialog, "m_value").Text = "53";
            typeof(FilterRuleDialog).GetMethod("DoAddTerm", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, null);
            Assert.Equal("tcp and udp.dstport=53", dialog.FilterText);
        }

        [Fact]
        public void ASavedFilterKeepsItsRowWhenARenameIsLeftOrItsExpressionCancelled()
        {
            Properties.Settings.Default.Filters = null;
            TestSupport.SetBoot("s_packetFilters", new PacketFilters());
            Boot.PacketFilters.PacketFiltersList.Add(new PacketFilter("tcp", "web"));
            FilterRulesDialog dialog = new FilterRulesDialog(TestSupport.Panel(TestSupport.NewAppForm()));
            ListView rows = Field<ListView>(dialog, "m_rulesListbox");
            MethodInfo complete = typeof(FilterRulesDialog).GetMethod("OnAfterLabelEditComplete", BindingFlags.NonPublic | BindingFlags.Instance);

            complete.Invoke(dialog, new object[] { new LabelEditEventArgs(0, null) });
            Assert.Single(rows.Items);
            TestSupport.WithModal<object>(() => complete.Invoke(dialog, new object[] { new LabelEditEventArgs(0, "mail") }),
                f => f.DialogResult = DialogResult.Cancel);
            Assert.Single(rows.Items);
            Assert.Equal("mail", dialog.Filters.Single().FilterName);
        }

        static PacketColourRule Rule(string name, string expression, Color background)
        {
            return new PacketColourRule(name, new PacketFilter(expression), background, Color.FromArgb(128, 1, 2, 3));
        }

        [Fact]
        public void TheFirstMatchingRuleColoursEachRow()
        {
            TestSupport.SetBoot("s_packetColours", new PacketColours());
            Boot.PacketColours.Rules = new List<PacketColourRule> {
                Rule("DNS", "udp.dstport=53", Color.Red), Rule("UDP", "udp", Color.Blue) };
            AppPanel panel = Load();

            ListView list = Field<ListView>(panel.LowLevelPanel, "m_lowLevel");
            Dictionary<uint, ListViewItem> rows = list.Items.Cast<ListViewItem>().ToDictionary(i => (uint)i.Tag);
            Assert.Equal(Color.Red.ToArgb(), rows[3].BackColor.ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), rows[6].BackColor.ToArgb());
            Assert.Equal(Color.FromArgb(128, 1, 2, 3), rows[6].ForeColor);
            Assert.Equal(Color.White.ToArgb(), rows[4].BackColor.ToArgb());
        }

        [Fact]
        public void ColourRulesSurviveSaveAndLoad()
        {
            TestSupport.SetBoot("s_packetColours", new PacketColours());
            Boot.PacketColours.Rules = new List<PacketColourRule> {
                Rule("Port=80", "tcp.dstport=80 || udp.srcport!=1", Color.FromArgb(10, 20, 30, 40)), Rule("Arp", "arp", Color.Green) };
            PacketColoursDialog dialog = new PacketColoursDialog();
            typeof(PacketColoursDialog).GetMethod("OnOK", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(dialog, new object[] { null, null });
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Reload();

            List<PacketColourRule> loaded = new PacketColours().Rules;
            Assert.Equal(new[] { "Port=80", "Arp" }, loaded.Select(r => r.Name));
            Assert.Equal("tcp.dstport=80 || udp.srcport!=1", loaded[0].Filter.FilterExpression);
            Assert.Equal(Color.FromArgb(10, 20, 30, 40), loaded[0].BackgroundColour);
            Assert.Equal(Color.FromArgb(128, 1, 2, 3), loaded[1].TextColour);
        }

        [Fact]
        public void AStoredColourEntryWithoutARuleIsSkipped()
        {
            Properties.Settings.Default.ColourRules = new StringCollection {
                "broken", LayerUtilities.KeyValToString("Arp", Rule("Arp", "arp", Color.Green).ToString()) };
            PacketColours colours = new PacketColours();
            Assert.Equal(new[] { "Arp" }, colours.Rules.Select(r => r.Name));
        }

        [Fact]
        public void IntegerFieldsCompareAsLongsWithEachOperator()
        {
            Assert.Equal("1,2,5", Matching("tcp.seq>-1"));
            Assert.Equal("1", Matching("tcp.seq>=4000000000"));
            Assert.Equal("2,5", Matching("tcp.seq<4000000000"));
            Assert.Equal("1,2,5", Matching("tcp.seq<=4000000000 && ipv4.ttl<=64"));
            Assert.Equal("1", Matching("tcp.seq=4000000000"));
            Assert.Equal("1,2", Matching("tcp.seq!=1"));
            Assert.Equal("3,4,6", Matching("!(tcp.seq=http)"));
        }

        [Fact]
        public void StringFieldsMatchExactlyAndHaveNoOrdering()
        {
            Assert.Equal("2", Matching("ipv4.srcip = 10.0.0.2"));
            Assert.Equal("1,3,5,6", Matching("ethernet.srcmac=00-11-22-33-44-55 && ipv4.srcip!=10.0.0.2"));
            Assert.Equal("", Matching("ethernet.dstmac=66-77-88-99-aa-bb || !(ethernet.dstmac!=66-77-88-99-aa-bb)"));
            Assert.Equal("4", Matching("!(ipv4.srcip>10.0.0.1)"));
            Assert.Equal("4", Matching("!(ipv4.options=1)"));
        }

        [Fact]
        public void AnUnknownFieldOrKeyIsAnErrorButAnAbsentLayerIsFalse()
        {
            Assert.Equal("1,2,3,4,5", Matching("!(udp.dstport=80)"));
            Assert.Equal("3,4,6", Matching("!(tcp.nosuch=1)"));
            Assert.Equal("", Matching("!(dstport=80)"));
            Assert.Equal("", Matching("!(tcp.dstport=)"));
            Assert.Equal("", Matching("!(=80)"));
        }

        [Fact]
        public void BracketsNestAndAMismatchMatchesNothing()
        {
            Assert.Equal("1,2,5", Matching("!(udp || ! (tcp))"));
            Assert.Equal("", Matching("!(tcp"));
            Assert.Equal("", Matching("!udp)"));
        }

        [Fact]
        public void AndBindsTighterAndADanglingOperatorMatchesNothing()
        {
            Assert.Equal("2,3,6", Matching("udp || tcp && tcp.srcport=80"));
            Assert.Equal("", Matching("tcp OR udp"));
            Assert.Equal("", Matching("!(&& tcp)"));
            Assert.Equal("", Matching("!(udp ||)"));
        }
    }
}
