/*
 * Lets the user manage a working copy of the global packet filter list in a two-column list view,
 * and hand one filter to the application panel. Row i of the list matches m_filters[i], except a
 * new row appended at the end, which joins m_filters only after its name is typed and its
 * expression dialog returns OK. Label edits finish later: the edit handler starts a thread that
 * waits, then invokes OnAfterLabelEditComplete on the UI thread, which removes or names the row
 * and opens the expression editor. OK writes the copy back to Boot.PacketFilters; Cancel discards
 * it.
 */
namespace LayerView
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;

    public class FilterRulesDialog : Form
    {
        /// <summary>
        /// Signature used with Invoke to carry the label edit arguments back to the UI thread.
        /// </summary>
        private delegate void AfterLabelEditComplete(LabelEditEventArgs e);    
        private delegate void UpdateListDelegate();

        private IContainer components;
        private ToolStrip m_toolstrip;
        private ToolStripButton m_newRule;
        private ToolStripButton m_changeRule;
        private ToolStripButton m_deleteRule;
        private Button m_cancel;
        private Button m_ok;
        private ListView m_rulesListbox;
        private ColumnHeader m_colFilterName;
        private ColumnHeader m_colFilterExpression;
        private ToolStripButton m_applyRule;
        private Label label1;
        /// <summary>
        /// Working copy changed by every button; indexes match list rows, and a row at index Count
        /// is an unsaved new one.
        /// </summary>
        private List<PacketFilter> m_filters;
        private AppPanel m_appPanel;

        public FilterRulesDialog(AppPanel appPanel)
        {
            m_appPanel = appPanel;

            List<PacketFilter> filters = Boot.PacketFilters.PacketFiltersList;
            m_filters = new List<PacketFilter>();
            for (int i = 0; i < filters.Count; i++)
            {
                // New objects are built so renames and expression edits stay out of the shared
                // list until OK.
                m_filters.Add(new PacketFilter(filters[i].FilterExpression, filters[i].FilterName));
            }

            InitializeComponent();

            UpdateList();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FilterRulesDialog));
            m_toolstrip = new ToolStrip();
            m_newRule = new ToolStripButton();
            m_changeRule = new ToolStripButton();
            m_deleteRule = new ToolStripButton();
            m_applyRule = new ToolStripButton();
            m_cancel = new Button();
            m_ok = new Button();
            m_rulesListbox = new ListView();
            m_colFilterName = new ColumnHeader();
            m_colFilterExpression = new ColumnHeader();
            label1 = new Label();
            m_toolstrip.SuspendLayout();
            SuspendLayout();

            m_toolstrip.BackColor = SystemColors.Control;
            m_toolstrip.CanOverflow = false;
            m_toolstrip.GripStyle = ToolStripGripStyle.Hidden;
            m_toolstrip.Items.AddRange(new ToolStripItem[] {
                m_newRule,
                m_changeRule,
                m_deleteRule,
                m_applyRule});
            m_toolstrip.Location = new Point(0, 0);
            m_toolstrip.Name = "m_toolstrip";
            m_toolstrip.Padding = new Padding(12, 12, 12, 0);
            m_toolstrip.Size = new Size(393, 35);
            m_toolstrip.Stretch = true;
            m_toolstrip.TabIndex = 4;

            m_newRule.Image = Properties.Resources.BtnNew;
            m_newRule.ImageTransparentColor = Color.Magenta;
            m_newRule.Name = "m_newRule";
            m_newRule.Size = new Size(90, 20);
            m_newRule.Text = "New Filter...";
            m_newRule.ToolTipText = "Add New Rule...";
            m_newRule.Click += new EventHandler(OnClickNewFilter);

            m_changeRule.Image = Properties.Resources.BtnOpen;
            m_changeRule.ImageTransparentColor = Color.Magenta;
            m_changeRule.Name = "m_changeRule";
            m_changeRule.Size = new Size(86, 20);
            m_changeRule.Text = "Edit Filter...";
            m_changeRule.ToolTipText = "Update Selected Rule Settings";
            m_changeRule.Click += new EventHandler(OnClickChangeFilter);

            m_deleteRule.Image = (Image)resources.GetObject("m_deleteRule.Image");
            m_deleteRule.ImageTransparentColor = Color.Magenta;
            m_deleteRule.Name = "m_deleteRule";
            m_deleteRule.Size = new Size(61, 20);
            m_deleteRule.Text = "Delete";
            m_deleteRule.ToolTipText = "Delete Selected Rule";
            m_deleteRule.Click += new EventHandler(OnClickDeleteRule);

            m_applyRule.Image = (Image)resources.GetObject("m_applyRule.Image");
            m_applyRule.ImageTransparentColor = Color.Magenta;
            m_applyRule.Name = "m_applyRule";
            m_applyRule.Size = new Size(59, 20);
            m_applyRule.Text = "Apply";
            m_applyRule.Click += new EventHandler(OnClickApplyRule);

            m_cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_cancel.DialogResult = DialogResult.Cancel;
            m_cancel.Location = new Point(306, 237);
            m_cancel.Name = "m_cancel";
            m_cancel.Size = new Size(75, 23);
            m_cancel.TabIndex = 5;
            m_cancel.Text = "Cancel";
            m_cancel.UseVisualStyleBackColor = true;

            m_ok.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_ok.DialogResult = DialogResult.OK;
            m_ok.Location = new Point(225, 237);
            m_ok.Name = "m_ok";
            m_ok.Size = new Size(75, 23);
            m_ok.TabIndex = 6;
            m_ok.Text = "OK";
            m_ok.UseVisualStyleBackColor = true;
            m_ok.Click += new EventHandler(OnOK);

            m_rulesListbox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_rulesListbox.Columns.AddRange(new ColumnHeader[] {
                m_colFilterName,
                m_colFilterExpression});
            m_rulesListbox.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            m_rulesListbox.LabelEdit = true;
            m_rulesListbox.Location = new Point(12, 61);
            m_rulesListbox.Name = "m_rulesListbox";
            m_rulesListbox.Size = new Size(369, 170);
            m_rulesListbox.TabIndex = 8;
            m_rulesListbox.UseCompatibleStateImageBehavior = false;
            m_rulesListbox.View = View.Details;
            m_rulesListbox.AfterLabelEdit += new LabelEditEventHandler(OnAfterLabelEdit);
            m_rulesListbox.DoubleClick += new EventHandler(OnClickChangeFilter);

            m_colFilterName.Text = "Filter Name";
            m_colFilterName.Width = 150;

            m_colFilterExpression.Text = "Filter Expression";
            m_colFilterExpression.Width = 210;

            label1.AutoSize = true;
            label1.Location = new Point(12, 45);
            label1.Name = "label1";
            label1.Size = new Size(371, 13);
            label1.TabIndex = 9;
            label1.Text = "The following filters have been saved. To apply one, select it and click Apply.";

            AcceptButton = m_ok;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = m_cancel;
            ClientSize = new Size(393, 272);
            Controls.Add(label1);
            Controls.Add(m_rulesListbox);
            Controls.Add(m_ok);
            Controls.Add(m_cancel);
            Controls.Add(m_toolstrip);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FilterRulesDialog";
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "Saved Packet Filters";
            m_toolstrip.ResumeLayout(false);
            m_toolstrip.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        private void OnClickNewFilter(object sender, EventArgs e)
        {
            // Label editing is turned off again after each edit finishes, and BeginEdit needs it
            // on. The row lands at index m_filters.Count, which later code reads as a new row.
            m_rulesListbox.LabelEdit = true;
            m_rulesListbox.Items.Add("<Enter Filter Name>");
            m_rulesListbox.Items[m_rulesListbox.Items.Count - 1].BeginEdit();
        }

        // Once we finish editing the label, call OnAfterLabelEditComplete.
        private void OnAfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            // From http://msdn.microsoft.com/en-us/library/system.windows.forms.listviewitem.labeledit.aspx
            // Called when the user finishes editing the label.  The user
            // pressed Esc (label.Text = null), pressed Enter
            // (e.Label contains the current label), or clicked elsewhere (e.Label contains the current label).

            // You cannot stop this processing by setting e.CancelEdit to True.
            // Avoid doing lots of processing in this event handler  If it
            // takes longer than 1/10 second to return, the message queue can
            // become backed up since this method is called on the GUI thread,
            // which is also responsible for drawing ListView items.
            Thread t = new Thread(new ParameterizedThreadStart(WaitThenUpdateList));
            // Work is deferred to WaitThenUpdateList, so the modal expression dialog and the list
            // rebuild do not run inside this handler.
            t.Start(e);
        }

        private void OnAfterLabelEditComplete(LabelEditEventArgs e)
        {
            // We don't want to edit the label once we're done.
            m_rulesListbox.LabelEdit = false;

            // If the user hit the escape key, no text row was added.  Delete the new ListViewItem.
            if (e.Label == null || "<Enter Filter Name>".Equals(e.Label))
            {
                // Leaving the placeholder text unchanged counts the same as pressing Esc. A saved
                // row keeps its row and name.
                if (e.Item >= m_filters.Count)
                    m_rulesListbox.Items.RemoveAt(e.Item);
            }
            else
            {
                // A saved row takes the typed name. If the expression dialog is cancelled, a new
                // named row is removed so the rows stay in step with m_filters.
                if (e.Item < m_filters.Count)
                    m_filters[e.Item].FilterName = e.Label;
                // On OK, EditFilter rebuilds the rows from m_filters, so the new row reappears
                // with its name and expression.
                if (!EditFilter(e.Item) && e.Item >= m_filters.Count)
                {
                    m_rulesListbox.Items.RemoveAt(e.Item);
                }
            }
        }
        
        private void WaitThenUpdateList(object e)
        {
            Thread.Sleep(500);
            // If the dialog was closed during the wait, the edit is dropped. Invoke is needed
            // because controls may be touched only from the thread that created them, and it
            // blocks this thread until the handler returns.
            if (Visible)
            {
                this.Invoke(new AfterLabelEditComplete(OnAfterLabelEditComplete), e);
            }
        }

        private void OnClickChangeFilter(object sender, EventArgs e)
        {
            EditFilter(GetSelectedIndex());
        }

        /// <summary>
        /// Returns true only when the expression dialog ends with OK; an index of -1 means nothing
        /// is selected.
        /// </summary>
        private bool EditFilter(int idx)
        {
            if (idx < 0)
            {
                // no row selected
                return false;
            }

            // null means this is a new row
            PacketFilter existingFilter = idx < m_filters.Count ? m_filters[idx] : null;
           
            // For a new row the name comes from the row text, which the finished label edit has
            // set.
            var filterName = existingFilter == null ? m_rulesListbox.Items[idx].Text : existingFilter.FilterName;

            FilterRuleDialog dialog = new FilterRuleDialog();
            dialog.FilterText = (existingFilter == null) ? "" : existingFilter.FilterExpression;
            dialog.AllowSave = false;
            if (DialogResult.OK == dialog.ShowDialog())
            {
                if (existingFilter == null)
                {
                    existingFilter = new PacketFilter(dialog.FilterText);
                    existingFilter.FilterName = filterName;
                    m_filters.Add(existingFilter);
                }
                else
                {
                    m_filters[idx].FilterExpression = dialog.FilterText;
                }

                // A form shown with ShowDialog is not disposed when it closes, so it is disposed
                // here on both paths.
                dialog.Close();
                dialog.Dispose();
                UpdateList();
                return true;
            }

            dialog.Close();
            dialog.Dispose();   

            return false;
        }

        private void OnClickDeleteRule(object sender, EventArgs e)
        {
            int idx = GetSelectedIndex();
            if (idx >= 0)
            {
                // Only the working copy shrinks; the shared list changes on OK.
                m_filters.RemoveAt(idx);
                UpdateList();
            }
        }

        private int GetSelectedIndex()
        {
            if (m_rulesListbox.SelectedIndices.Count > 0)
            {
                // With several rows selected, only the first is used.
                return m_rulesListbox.SelectedIndices[0];
            }
            return -1;
        }

        private void UpdateList()
        {
            m_rulesListbox.BeginUpdate();
            m_rulesListbox.Items.Clear();
            
            for (int i = 0; i < m_filters.Count; i++)
            {
                // Rebuilding from m_filters drops any row not yet saved to it; the empty-string
                // concatenation shows a null name or expression as blank text.
                ListViewItem lvi = new ListViewItem("" + m_filters[i].FilterName);
                ListViewItem.ListViewSubItem lvsi = new ListViewItem.ListViewSubItem(lvi, "" + m_filters[i].FilterExpression);
                lvi.SubItems.Add(lvsi);
                m_rulesListbox.Items.Add(lvi);
            }

            m_rulesListbox.EndUpdate();
        }

        private void OnOK(object sender, EventArgs e)
        {
            // The working list itself is handed over, so it becomes the shared list; the button's
            // OK result then closes the dialog.
            Boot.PacketFilters.PacketFiltersList = m_filters;
            Boot.PacketFilters.UpdateFilterList();
        }

        public List<PacketFilter> Filters
        {
            get
            {
                // Same instance that OK installs as the shared list.
                return m_filters;
            }
        }

        private void OnClickApplyRule(object sender, EventArgs e)
        {
            int idx = GetSelectedIndex();
            // The bounds check skips a new row that has no filter yet; applying does not save
            // pending edits.
            PacketFilter filter = (idx >= 0 && idx < m_filters.Count) ? m_filters[idx] : null;
            if(filter != null)
            {
                m_appPanel.SetFilter(filter);
            }
        }

    }
}
