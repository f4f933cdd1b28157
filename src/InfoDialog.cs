using System.Drawing;
using System.Windows.Forms;

namespace LayerView
{
    /// <summary>
    /// Message dialog showing read-only RTF text above a row of buttons. Each button is given as
    /// "name/Caption" and closes the dialog with the DialogResult at the same index.
    /// </summary>
    public class InfoDialog : Form
    {
        private System.ComponentModel.IContainer components;
        private RichTextBox m_text;

        public InfoDialog(string title, string rtf, string[] buttons, DialogResult[] results)
        {
            InitializeComponent();
            Text = title;
            m_text.Rtf = rtf;

            // The buttons are placed right to left from the last, so they read in the given order
            // and end at the right edge.
            int x = ClientSize.Width - 12;
            for (int i = buttons.Length - 1; i >= 0; i--)
            {
                int nSlash = buttons[i].IndexOf('/');
                Button b = new Button();
                b.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
                b.DialogResult = results[i];
                b.Name = buttons[i].Substring(0, nSlash);
                b.Text = buttons[i].Substring(nSlash + 1);
                b.Size = new Size(110, 25);
                x -= b.Width;
                b.Location = new Point(x, ClientSize.Height - 37);
                x -= 6;
                b.TabIndex = i + 1;
                b.UseVisualStyleBackColor = true;
                Controls.Add(b);
            }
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
            m_text = new RichTextBox();
            SuspendLayout();

            m_text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_text.BackColor = SystemColors.Control;
            m_text.BorderStyle = BorderStyle.None;
            m_text.Location = new Point(12, 12);
            m_text.Name = "m_text";
            m_text.ReadOnly = true;
            m_text.Size = new Size(446, 196);
            m_text.TabIndex = 0;
            m_text.TabStop = false;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(470, 257);
            Controls.Add(m_text);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "InfoDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "InfoDialog";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
