using System.Drawing;
using System.Windows.Forms;

namespace LayerView
{
    /// <summary>
    /// Asks for the name to save a filter under. OK is enabled only while the name is not blank.
    /// </summary>
    public class SaveFilterRuleDialog : Form
    {
        private Label m_label;
        private TextBox m_name;
        private Button m_ok;
        private Button m_cancel;

        public SaveFilterRuleDialog()
        {
            InitializeComponent();
            UpdateOK();
        }

        public string FilterName
        {
            get { return m_name.Text; }
        }

        private void InitializeComponent()
        {
            m_label = new Label();
            m_name = new TextBox();
            m_ok = new Button();
            m_cancel = new Button();
            SuspendLayout();

            m_label.AutoSize = true;
            m_label.Location = new Point(12, 15);
            m_label.Name = "m_label";
            m_label.TabIndex = 0;
            m_label.Text = "Filter name:";

            m_name.Location = new Point(90, 12);
            m_name.Name = "m_name";
            m_name.Size = new Size(222, 20);
            m_name.TabIndex = 1;
            m_name.TextChanged += new System.EventHandler(OnNameChanged);

            m_ok.DialogResult = DialogResult.OK;
            m_ok.Location = new Point(156, 45);
            m_ok.Name = "m_ok";
            m_ok.Size = new Size(75, 23);
            m_ok.TabIndex = 2;
            m_ok.Text = "OK";
            m_ok.UseVisualStyleBackColor = true;

            m_cancel.DialogResult = DialogResult.Cancel;
            m_cancel.Location = new Point(237, 45);
            m_cancel.Name = "m_cancel";
            m_cancel.Size = new Size(75, 23);
            m_cancel.TabIndex = 3;
            m_cancel.Text = "Cancel";
            m_cancel.UseVisualStyleBackColor = true;

            AcceptButton = m_ok;
            CancelButton = m_cancel;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(324, 80);
            Controls.Add(m_label);
            Controls.Add(m_name);
            Controls.Add(m_ok);
            Controls.Add(m_cancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SaveFilterRuleDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Save Filter";
            ResumeLayout(false);
            PerformLayout();
        }

        private void UpdateOK()
        {
            m_ok.Enabled = m_name.Text.Trim().Length > 0;
        }

        private void OnNameChanged(object sender, System.EventArgs e)
        {
            UpdateOK();
        }
    }
}
