using System;
using System.Drawing;
using System.Windows.Forms;

namespace LayerView
{
    /// <summary>
    /// Edits parent.Rules[index], or adds a new rule to the end of the list when index is -1.
    /// The parent list is changed only on OK.
    /// </summary>
    public class PacketColoursRuleDialog : Form
    {
        private int m_index;
        private PacketColoursDialog m_parent;

        private Label m_nameLabel;
        private TextBox m_name;
        private Label m_filterLabel;
        private TextBox m_filter;
        private Button m_editFilter;
        private Button m_textColour;
        private Button m_backgroundColour;
        private Label m_sample;
        private Button m_ok;
        private Button m_cancel;

        public PacketColoursRuleDialog(int index, PacketColoursDialog parent)
        {
            m_index = index;
            m_parent = parent;
            InitializeComponent();

            if (index >= 0)
            {
                PacketColourRule rule = parent.Rules[index];
                m_name.Text = rule.Name;
                m_filter.Text = rule.Filter.FilterExpression;
                m_sample.ForeColor = rule.TextColour;
                m_sample.BackColor = rule.BackgroundColour;
            }
        }

        private void InitializeComponent()
        {
            m_nameLabel = new Label();
            m_name = new TextBox();
            m_filterLabel = new Label();
            m_filter = new TextBox();
            m_editFilter = new Button();
            m_textColour = new Button();
            m_backgroundColour = new Button();
            m_sample = new Label();
            m_ok = new Button();
            m_cancel = new Button();
            SuspendLayout();

            m_nameLabel.AutoSize = true;
            m_nameLabel.Location = new Point(12, 15);
            m_nameLabel.Name = "m_nameLabel";
            m_nameLabel.TabIndex = 0;
            m_nameLabel.Text = "Name:";

            m_name.Location = new Point(70, 12);
            m_name.Name = "m_name";
            m_name.Size = new Size(330, 20);
            m_name.TabIndex = 1;

            m_filterLabel.AutoSize = true;
            m_filterLabel.Location = new Point(12, 44);
            m_filterLabel.Name = "m_filterLabel";
            m_filterLabel.TabIndex = 2;
            m_filterLabel.Text = "Filter:";

            m_filter.Location = new Point(70, 41);
            m_filter.Name = "m_filter";
            m_filter.Size = new Size(249, 20);
            m_filter.TabIndex = 3;

            m_editFilter.Location = new Point(325, 39);
            m_editFilter.Name = "m_editFilter";
            m_editFilter.Size = new Size(75, 23);
            m_editFilter.TabIndex = 4;
            m_editFilter.Text = "Edit...";
            m_editFilter.UseVisualStyleBackColor = true;
            m_editFilter.Click += new EventHandler(OnClickEditFilter);

            m_textColour.Location = new Point(70, 72);
            m_textColour.Name = "m_textColour";
            m_textColour.Size = new Size(110, 23);
            m_textColour.TabIndex = 5;
            m_textColour.Text = "Text Colour...";
            m_textColour.UseVisualStyleBackColor = true;
            m_textColour.Click += new EventHandler(OnClickColour);

            m_backgroundColour.Location = new Point(186, 72);
            m_backgroundColour.Name = "m_backgroundColour";
            m_backgroundColour.Size = new Size(133, 23);
            m_backgroundColour.TabIndex = 6;
            m_backgroundColour.Text = "Background Colour...";
            m_backgroundColour.UseVisualStyleBackColor = true;
            m_backgroundColour.Click += new EventHandler(OnClickColour);

            // The sample starts in the defaults PacketColourRule.FromString uses.
            m_sample.BorderStyle = BorderStyle.FixedSingle;
            m_sample.BackColor = Color.White;
            m_sample.ForeColor = Color.Black;
            m_sample.Location = new Point(325, 72);
            m_sample.Name = "m_sample";
            m_sample.Size = new Size(75, 23);
            m_sample.TabIndex = 7;
            m_sample.Text = "Sample";
            m_sample.TextAlign = ContentAlignment.MiddleCenter;

            m_ok.DialogResult = DialogResult.OK;
            m_ok.Location = new Point(244, 110);
            m_ok.Name = "m_ok";
            m_ok.Size = new Size(75, 23);
            m_ok.TabIndex = 8;
            m_ok.Text = "OK";
            m_ok.UseVisualStyleBackColor = true;
            m_ok.Click += new EventHandler(OnOK);

            m_cancel.DialogResult = DialogResult.Cancel;
            m_cancel.Location = new Point(325, 110);
            m_cancel.Name = "m_cancel";
            m_cancel.Size = new Size(75, 23);
            m_cancel.TabIndex = 9;
            m_cancel.Text = "Cancel";
            m_cancel.UseVisualStyleBackColor = true;

            AcceptButton = m_ok;
            CancelButton = m_cancel;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(412, 145);
            Controls.Add(m_nameLabel);
            Controls.Add(m_name);
            Controls.Add(m_filterLabel);
            Controls.Add(m_filter);
            Controls.Add(m_editFilter);
            Controls.Add(m_textColour);
            Controls.Add(m_backgroundColour);
            Controls.Add(m_sample);
            Controls.Add(m_ok);
            Controls.Add(m_cancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "PacketColoursRuleDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Colour Rule";
            ResumeLayout(false);
            PerformLayout();
        }

        private void OnClickEditFilter(object sender, EventArgs e)
        {
            FilterRuleDialog dialog = new FilterRuleDialog();
            dialog.FilterText = m_filter.Text;
            dialog.AllowSave = false;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                m_filter.Text = dialog.FilterText;
            }
            dialog.Dispose();
        }

        private void OnClickColour(object sender, EventArgs e)
        {
            bool bText = sender == m_textColour;
            ColorDialog dialog = new ColorDialog();
            dialog.Color = bText ? m_sample.ForeColor : m_sample.BackColor;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                if (bText)
                    m_sample.ForeColor = dialog.Color;
                else
                    m_sample.BackColor = dialog.Color;
            }
            dialog.Dispose();
        }

        private void OnOK(object sender, EventArgs e)
        {
            if (m_index < 0)
            {
                m_parent.Rules.Add(new PacketColourRule(m_name.Text, new PacketFilter(m_filter.Text),
                                                        m_sample.BackColor, m_sample.ForeColor));
            }
            else
            {
                PacketColourRule rule = m_parent.Rules[m_index];
                rule.Name = m_name.Text;
                rule.Filter = new PacketFilter(m_filter.Text);
                rule.TextColour = m_sample.ForeColor;
                rule.BackgroundColour = m_sample.BackColor;
            }
        }
    }
}
