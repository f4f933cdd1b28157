/*
 * Asks a yes/no question in a modal dialog, unless an answer for the same id is already recorded
 * in application settings; in that case the recorded answer is returned and nothing is shown.
 * GetResult is the entry point. It checks the DontShowMessages id list and shows the form only
 * when the id is absent. It records the answer only when the checkbox is ticked and the user chose
 * Yes or No. The label resize handler grows or shrinks the form to fit the question text.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LayerView
{
    /*
     *
     * Message Box class with Checkbox to specify if the question asked should be
     * asked in future. Class first checks if the setting is already saved in
     * settings and returns the answer if it is. If the answer is not already saved
     * we display the message box.
     *
     */
    public class DontShowMessageBox : Form
    {
        private System.ComponentModel.IContainer components;
        private Label m_text;
        private CheckBox m_remember;
        private Button m_no;
        private Button m_yes;
        /// <summary>
        /// Key for the stored answer; id "Exit" reads and writes the setting named "MessageExit".
        /// </summary>
        private string m_id;

        public DontShowMessageBox(string id, string title, string text)
        {
            m_id = id;
            InitializeComponent();
            Text = title;
            m_text.Text = text;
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
            m_text = new Label();
            m_remember = new CheckBox();
            m_no = new Button();
            m_yes = new Button();
            SuspendLayout();

            m_text.Location = new Point(12, 21);
            m_text.Name = "m_text";
            m_text.Size = new Size(446, 58);
            m_text.TabIndex = 0;
            m_text.Text = "label1";
            m_text.ClientSizeChanged += new System.EventHandler(OnTextClientSizeChanged);

            m_remember.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            m_remember.AutoSize = true;
            m_remember.Location = new Point(12, 130);
            m_remember.Name = "m_remember";
            m_remember.Size = new Size(190, 17);
            m_remember.TabIndex = 1;
            m_remember.Text = "Remember my answer for next time";
            m_remember.UseVisualStyleBackColor = true;

            m_no.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_no.DialogResult = DialogResult.No;
            m_no.Location = new Point(348, 102);
            m_no.Name = "m_no";
            m_no.Size = new Size(110, 25);
            m_no.TabIndex = 2;
            m_no.Text = "No";
            m_no.UseVisualStyleBackColor = true;

            m_yes.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_yes.DialogResult = DialogResult.Yes;
            m_yes.Location = new Point(232, 102);
            m_yes.Name = "m_yes";
            m_yes.Size = new Size(110, 25);
            m_yes.TabIndex = 2;
            m_yes.Text = "Yes";
            m_yes.UseVisualStyleBackColor = true;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(470, 159);
            Controls.Add(m_yes);
            Controls.Add(m_no);
            Controls.Add(m_remember);
            Controls.Add(m_text);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "DontShowMessageBox";
            ShowInTaskbar = false;
            Text = "DontShowMessageBox";
            ResumeLayout(false);
            PerformLayout();
        }

        public DialogResult GetResult()
        {
            var properties = Properties.Settings.Default;
            if (properties.DontShowMessages == null)
            {
                // Creates the list on first use so the later Contains and Add calls have a
                // collection to work on.
                properties.DontShowMessages = new System.Collections.Specialized.StringCollection();
            }

            var value = properties["Message" + m_id];

            // has the answer for this question been decided previously?
            if (properties.DontShowMessages == null || !properties.DontShowMessages.Contains(m_id))
            {
                DialogResult result = ShowDialog();

                if (m_remember.Checked)
                {
                    // Closing the dialog some other way gives a result that is neither Yes nor No,
                    // so nothing is remembered even with the box ticked.
                    if ((result == DialogResult.Yes) || (result == DialogResult.No))
                    {
                        // save the answer
                        properties["Message" + m_id] = (result == DialogResult.Yes) ? "yes" : "no";
                        // save we know about this answer
                        properties.DontShowMessages.Add(m_id);             
                    }
                }

                return result;
            }
            else
            {
                // Any stored value other than "yes" counts as No.
                if (value.Equals("yes"))
                {
                    return DialogResult.Yes;
                }
                else
                {
                    return DialogResult.No;
                }
            }
        }

        private void OnTextClientSizeChanged(object sender, System.EventArgs e)
        {
            // dy is the space the form keeps around the label; with form height 198 and label 58,
            // dy is 140, so a label grown to 80 makes the form 220.
            int dy = Height - m_text.Height;
            m_text.Height = m_text.ClientSize.Height;
            Height = m_text.Height + dy;
        }
    }
}
