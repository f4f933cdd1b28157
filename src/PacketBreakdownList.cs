/*
 * Shows one protocol layer's decoded values as a tree under a painted gradient header, and passes
 * the selected value's bit range back to the owning breakdown. SetPacketBreakdown reads fields and
 * values from a Layer and builds nodes with AddNode. AddNode matches each value to its field by
 * name and, for values with several iteration ids, uses FindAddNodeParent to find or create group
 * nodes keyed by dotted "name#id" paths. Each node carries a PacketDataValueTag holding its value
 * and that path key. Expanding, collapsing, layout and reloading all call UpdateFullSize, which
 * sums the visible rows so a Stretchy list can grow its minimum size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LayerView.Properties;
using System.Drawing.Drawing2D;

namespace LayerView
{
    class PacketBreakdownList : UserControl
    {
        private Layer m_packet;
        private PacketDataField[] m_fields;
        private PacketDataValue[] m_values;
        /// <summary>
        /// Layer name, or null when no layer is loaded; OnPaint treats null as the cue to draw the
        /// header text in grey.
        /// </summary>
        private string m_protocol;
        private string m_title;
        private string m_layerTitle;
        /// <summary>
        /// Index this list occupies in the owning breakdown, passed back when the close button
        /// toggles visibility.
        /// </summary>
        private int m_nLayer;
        private Bitmap m_icon;
        private ToolbarButton m_close;
        /// <summary>
        /// Owner that receives bit highlights and visibility toggles; may be null, in which case no
        /// close button is made and selection highlights nothing.
        /// </summary>
        private PacketBreakdown m_packetBreakdown;
        private TreeView m_tree;
        private bool m_bStretchy;
        private Dictionary<String, List<PacketDataField>> m_listOrders = new Dictionary<string, List<PacketDataField>>();

        /// <summary>
        /// The fields must be stored before Init runs, because Init decides from m_packetBreakdown
        /// whether to create the close button.
        /// </summary>
        public PacketBreakdownList(PacketBreakdown packetBreakdown, string layerTitle, int nLayer, Bitmap icon)
        {
            m_packetBreakdown = packetBreakdown;
            m_layerTitle = layerTitle;
            m_nLayer = nLayer;
            m_icon = icon;
            Init();
        }

        /// <summary>
        /// Overrides the protocol name and layer title in the header; the setter repaints at once.
        /// </summary>
        public string Title
        {
            get { return m_title; }
            set { m_title = value; Refresh(); }
        }

        public bool TreeScroll
        {
            get { return m_tree.Scrollable; }
            set { m_tree.Scrollable = value; }
        }

        /// <summary>
        /// Setting this does not resize by itself; it takes effect at the next UpdateFullSize.
        /// </summary>
        public bool Stretchy
        {
            get { return m_bStretchy; }
            set { m_bStretchy = value; }
        }

        /// <summary>
        /// Builds the borderless tree and, only when an owner exists, the close button; the first
        /// UpdateFullSize sees an empty tree, so a Stretchy list starts at 20 by 20.
        /// </summary>
        private void Init()
        {
            m_tree = new TreeView();
            m_tree.Indent = 10;
            m_tree.HideSelection = false;
            m_tree.Scrollable = true;
            m_tree.BorderStyle = System.Windows.Forms.BorderStyle.None;
            m_tree.AfterSelect += new TreeViewEventHandler(OnSelectTreeNode);
            m_tree.AfterExpand += new TreeViewEventHandler(OnAfterExpandTree);
            m_tree.AfterCollapse += new TreeViewEventHandler(OnAfterCollapseTree);
            Controls.Add(m_tree);
            if (m_packetBreakdown != null)
            {
                m_close = new ToolbarButton(ToolbarButton.TYPE_NORMAL, Resources.LayerX, "Close");
                m_close.Click += new EventHandler(OnClickClose);
                this.Controls.Add(m_close);
            }
            UpdateFullSize();
        }

        /// <summary>
        /// Group nodes made by FindAddNodeParent carry a tag with a null value, so selecting them
        /// leaves the highlight unchanged.
        /// </summary>
        private void OnSelectTreeNode(object sender, TreeViewEventArgs e)
        {
            PacketDataValueTag tag = (PacketDataValueTag) e.Node.Tag;
            PacketDataValue pdv = tag == null ? null : tag.Value;
            if (pdv != null && m_packetBreakdown != null)
                m_packetBreakdown.SetHighlightedBits(tag.Value.BitFrom, tag.Value.BitLen);
        }

        private void OnAfterExpandTree(object sender, TreeViewEventArgs e)
        {
            UpdateFullSize();
        }

        private void OnAfterCollapseTree(object sender, TreeViewEventArgs e)
        {
            UpdateFullSize();
        }

        /// <summary>
        /// Adds 20 pixels each way to the visible tree extent. For example, three top-level rows of
        /// height 16, one expanded with two children, give 5 * 16 + 20 = 100 pixels high.
        /// </summary>
        private void UpdateFullSize()
        {
            Size treeSize = GetTreeSize(m_tree.Nodes);
            treeSize.Height += 20;
            treeSize.Width += 20;
            if (Stretchy)
                MinimumSize = treeSize;
        }

        /// <summary>
        /// Recursive: each non-null node adds one ItemHeight, and only expanded nodes add their
        /// children, so collapsed subtrees cost nothing; width is the widest label bound found at
        /// any visible level.
        /// </summary>
        private static Size GetTreeSize(TreeNodeCollection nodes)
        {
            Size total = new Size();
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i] != null)
                {
                    total.Height += nodes[i].TreeView.ItemHeight;
                    total.Width = Math.Max(total.Width, nodes[i].Bounds.Width);
                    if (nodes[i].IsExpanded)
                    {
                        Size s = GetTreeSize(nodes[i].Nodes);
                        total.Height += s.Height;
                        total.Width = Math.Max(total.Width, s.Width);
                    }
                }
            }
            return total;
        }

        /// <summary>
        /// Toggles rather than hides, so the same call flips the list back if the owner reports it
        /// hidden.
        /// </summary>
        private void OnClickClose(object sender, EventArgs e)
        {
            if (m_packetBreakdown != null)
                m_packetBreakdown.SetListVisible(m_nLayer, !m_packetBreakdown.IsListVisible(m_nLayer));
        }

        /// <summary>
        /// A null layer clears the tree and sets m_protocol to null, which greys the header and
        /// makes it fall back to the layer title.
        /// </summary>
        public void SetPacketBreakdown(Layer layer)
        {
            this.m_protocol = layer == null ? null : layer.Name;
            this.m_packet = layer;
            PacketDataField[] df = m_packet == null ? null : m_packet.GetAllDataFields();
            PacketDataValue[] dv = m_packet == null ? null : m_packet.DataValues;
            List<TreeNode> nodetree = new List<TreeNode>();
            // Values are added in order, and FindAddNodeParent matches value nodes as well as
            // group nodes by path, so a value whose path is a prefix of later values becomes their
            // parent only if it comes first.
            if (df != null && dv != null)
                for (int i = 0; i < dv.Length; i++)
                    AddNode(ref nodetree, dv[i], df);
            m_fields = df;
            m_values = dv;
            // Suspends tree repaints while the old nodes are swapped for the new ones.
            m_tree.BeginUpdate();
            m_tree.Nodes.Clear();
            m_tree.Nodes.AddRange(nodetree.ToArray());
            m_tree.EndUpdate();
            Refresh();
            UpdateFullSize();
        }

        /// <summary>
        /// Finds the field by linear search on IName; a value with no matching field is dropped
        /// without a node.
        /// </summary>
        private static void AddNode(ref List<TreeNode> nodes, PacketDataValue val, PacketDataField[] fields)
        {
            PacketDataField fld = null;
            for (int i = 0; i < fields.Length; i++)
            {
                if (fields[i].IName.Equals(val.Field))
                {
                    fld = fields[i];
                    break;
                }
            }
            if (fld != null)
            {
                // Only values with more than one iteration id are nested; a single id puts the
                // node at the top level.
                TreeNodeCollection ntc = val.IterationIds.Length > 1 ? FindAddNodeParent(ref nodes, val.Field, val.IterationIds, fields) : null;
                TreeNode tn = new TreeNode(fld.DisplayName + " = " + val.DisplayValue);
                tn.Tag = new PacketDataValueTag(val, GetNodeTag(val));
                if (ntc != null)
                    ntc.Add(tn);
                else nodes.Add(tn);
            }
        }

        /// <summary>
        /// Pairs each dotted name segment with its iteration id, stopping at the shorter array. For
        /// example, Field "opt.len" with ids {2, 0} gives "opt#2.len#0".
        /// </summary>
        private static string GetNodeTag(PacketDataValue val)
        {
            string[] iters = val.Field.Split(".".ToCharArray());
            uint[] iids = val.IterationIds;
            string tag = "";
            for (int i = 0; i < iters.Length && i < iids.Length; i++)
                tag += (tag.Length == 0 ? "" : ".") + iters[i] + "#" + iids[i];
            return tag;
        }

        /// <summary>
        /// Walks every name segment but the last, searching each level for a node whose tag equals
        /// the path so far. For example, "a.b.c" with ids {1, 0, 3} looks for "a#1" at the top,
        /// then "a#1.b#0" beneath it, and returns that node's children. Missing levels are created,
        /// titled with their path. If the name has more segments than ids, the loop does not run
        /// and null sends the node to the top level.
        /// </summary>
        private static TreeNodeCollection FindAddNodeParent(ref List<TreeNode> nodes, string iname, uint[] iterationIds, PacketDataField[] fields)
        {
            string[] iters = iname.Split(".".ToCharArray());
            string itparent = "";
            TreeNodeCollection tnc = null;
            for (int i = 0; iters.Length <= iterationIds.Length && i < iters.Length - 1; i++)
            {
                itparent += (itparent.Length == 0 ? "" : ".") + iters[i] + "#" + iterationIds[i];
                System.Collections.IEnumerator iter = tnc == null ? (System.Collections.IEnumerator)nodes.GetEnumerator() : tnc.GetEnumerator();
                bool found = false;
                while (!found && iter.MoveNext())
                {
                    TreeNode tn = (TreeNode) iter.Current;
                    // The cast relies on every node in the tree carrying a PacketDataValueTag,
                    // which all nodes built here do.
                    if (((PacketDataValueTag) tn.Tag).Tag.Equals(itparent))
                    {
                        tnc = tn.Nodes;
                        found = true;
                    }
                }
                if (!found)
                {
                    TreeNode tn = new TreeNode(itparent);
                    tn.Tag = new PacketDataValueTag(null, itparent);
                    // Created expanded so nested values show without the user opening each group.
                    tn.Expand();
                    if (tnc == null) 
                        nodes.Add(tn);
                    else tnc.Add(tn);
                    tnc = tn.Nodes;
                }
            }
            return tnc;
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            UpdateFullSize();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Graphics g = e.Graphics;

            // The bold header font also fixes the header height: font height plus one pixel of
            // padding above and below.
            Font fb = new Font(Font.FontFamily, 8.0f, FontStyle.Bold);
            const int HEAD_PADDING = 1;
            int nHeadHeight = fb.Height + 2 * HEAD_PADDING;
            Point pHeadFrom = new Point(Width / 2, 0),
                  pHeadTo = new Point(Width / 2, nHeadHeight);
            // The stops at 0.333 and 0.334 make an almost hard step between the upper and lower
            // gradient bands.
            float[] blends = { 0.0f, 0.333f, 0.334f, 1.0f };
            Color cHeadFrom = LayerUtilities.ToColour(0xfffefeff),
                  cHeadTo = LayerUtilities.ToColour(0xffe1e6f6),
                  cHeadMid1 = LayerUtilities.ToColour(0xffe5eaf5),
                  cHeadMid2 = LayerUtilities.ToColour(0xffd4dbed);
            LinearGradientBrush lgbrushHead = LayerUtilities.getGradientBrush(pHeadFrom, pHeadTo, blends, new Color[] { cHeadFrom, cHeadMid1, cHeadMid2, cHeadTo });

            // Draw header surface
            g.FillRectangle(lgbrushHead, 0, 0, Width, nHeadHeight);

            // Draw header text
            string sDisplayString = Title;
            // Header text falls back from Title to the protocol name, then to the layer title.
            if (sDisplayString == null)
                sDisplayString = m_protocol;
            if (sDisplayString == null)
                sDisplayString = m_layerTitle;
            bool bIsErrorLayer = m_protocol == null;
            int nTextLeft = 20;
            if (m_icon != null)
            {
                g.DrawImage(m_icon, new Rectangle(3, nHeadHeight / 2 - m_icon.Height / 2, m_icon.Width, m_icon.Height));
                // Text starts at least 20 pixels in, or 8 pixels past the icon; a 16-pixel icon
                // gives 24.
                nTextLeft = Math.Max(m_icon.Width + 8, 20);
            }
            g.DrawString(sDisplayString, fb,
                bIsErrorLayer ? Brushes.Gray : Brushes.Black, 
                new Point(nTextLeft, HEAD_PADDING));
            lgbrushHead.Dispose();
            fb.Dispose();

            // Close button
            if (m_close != null)
                m_close.SetBounds(Width - nHeadHeight - 1, 1, nHeadHeight - 2, nHeadHeight - 2);

            // The tree is resized and refreshed only when its bounds differ, so repeated paints do
            // not keep refreshing it.
            bool bNeedRefresh = false;
            Rectangle rectTree = new Rectangle(0, nHeadHeight, Width, Height - nHeadHeight);
            if (!m_tree.Bounds.Equals(rectTree))
            {
                m_tree.Bounds = rectTree;
                bNeedRefresh = true;
            }

            if (bNeedRefresh)
                m_tree.Refresh();
        }

        #region Renderers
        private class PacketBreakdownListHead : UserControl
        {
            public override Size MinimumSize
            {
                get
                {
                    return new Size(20, 20);
                }
                set
                {
                    base.MinimumSize = value;
                }
            }
            protected override void OnPaint(PaintEventArgs e)
            {
                e.Graphics.FillRectangle(Brushes.Blue, new Rectangle(0, 0, this.Width, this.Height));
            }
        }
        #endregion

        /// <summary>
        /// Pairs a node's value, which is null for group nodes, with the dotted "name#id" path that
        /// FindAddNodeParent matches to find parents.
        /// </summary>
        private class PacketDataValueTag
        {
            private PacketDataValue m_value;
            private string m_tag;

            public PacketDataValueTag(PacketDataValue value, string tag)
            {
                this.m_value = value;
                this.m_tag = tag;
            }

            public PacketDataValue Value
            {
                get { return m_value; }
                set { m_value = value; }
            }

            public string Tag
            {
                get { return m_tag; }
                set { m_tag = value; }
            }
        }
    }
}
