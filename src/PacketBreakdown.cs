using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using LayerView.Properties;

namespace LayerView
{
    /// <summary>
    /// Field breakdown of the selected packet: one PacketBreakdownList per layer, 2 to 5, stacked
    /// top to bottom in a scrolling pane. Each list is as tall as its tree, so the pane scrolls
    /// rather than the lists. A hidden list is taken out of the pane.
    /// </summary>
    public class PacketBreakdown : Panel
    {
        private LowLevelPanel m_lowLevelPanel;
        /// <summary>The lists for layers 2 to 5, at indexes 0 to 3.</summary>
        private PacketBreakdownList[] m_lists;
        private ScrollPaneLayoutEngine m_layoutEngine = new ScrollPaneLayoutEngine();

        public PacketBreakdown(LowLevelPanel lowLevelPanel)
        {
            m_lowLevelPanel = lowLevelPanel;
            m_layoutEngine.LayoutStyle = LayoutStyle.LAYOUT_SCROLLPANE;
            AutoScroll = true;
            BackColor = SystemColors.Window;
            m_lists = new PacketBreakdownList[] {
                new PacketBreakdownList(this, "Data Link Layer", 2, Resources.LayerLink),
                new PacketBreakdownList(this, "Network Layer", 3, Resources.LayerNet),
                new PacketBreakdownList(this, "Transport Layer", 4, Resources.LayerTrans),
                new PacketBreakdownList(this, "Application Layer", 5, Resources.LayerApp) };
            for (int i = 0; i < m_lists.Length; i++)
            {
                m_lists[i].Stretchy = true;
                m_lists[i].TreeScroll = false;
                m_lists[i].Margin = Padding.Empty;
                Controls.Add(m_lists[i]);
            }
        }

        public override LayoutEngine LayoutEngine
        {
            get { return m_layoutEngine; }
        }

        /// <summary>
        /// Shows each layer of the packet in its list; null empties all four.
        /// </summary>
        public void SetPacket(Packet p)
        {
            m_lists[0].SetPacketBreakdown(p == null ? null : p.Layer2Packet);
            m_lists[1].SetPacketBreakdown(p == null ? null : p.Layer3Packet);
            m_lists[2].SetPacketBreakdown(p == null ? null : p.Layer4Packet);
            m_lists[3].SetPacketBreakdown(p == null ? null : p.GetLayer5Packet());
        }

        public bool IsListVisible(int nLayer)
        {
            return Controls.Contains(m_lists[nLayer - 2]);
        }

        /// <summary>
        /// The layout engine stacks every child, so hiding means removing the list from the pane.
        /// The visible lists are re-added in layer order from the top of the pane, and the main
        /// window's View menu checks follow.
        /// </summary>
        public void SetListVisible(int nLayer, bool bVisible)
        {
            bool[] visible = new bool[m_lists.Length];
            for (int i = 0; i < m_lists.Length; i++)
                visible[i] = (i == nLayer - 2) ? bVisible : IsListVisible(i + 2);

            SuspendLayout();
            AutoScrollPosition = Point.Empty;
            Controls.Clear();
            for (int i = 0; i < m_lists.Length; i++)
            {
                if (visible[i])
                {
                    m_lists[i].Top = 0;
                    Controls.Add(m_lists[i]);
                }
            }
            ResumeLayout(true);

            m_lowLevelPanel.AppPanelParent.AppFormParent.UpdateListVisibleChecks();
        }

        public void SetHighlightedBits(int nBitFrom, int nBitLen)
        {
            m_lowLevelPanel.SetHighlightedBits(nBitFrom, nBitLen);
        }
    }
}
