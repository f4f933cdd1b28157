using System;
using System.Drawing;
using System.Windows.Forms;

namespace LayerView
{
    /// <summary>
    /// Edits the user preferences. Nothing changes until OK, which stores and saves them.
    /// </summary>
    public class AppPreferences : Form
    {
        // In DrawHostType order, so a list index is the setting's value.
        private static readonly string[] s_hostTypes = { "IP - name", "name - IP", "IP", "name" };

        private CheckBox m_promiscuous;
        private CheckBox m_nameLookups;
        private Label m_lowLevelLabel;
        private ComboBox m_lowLevelFormat;
        private Label m_conversationsLabel;
        private ComboBox m_conversationsFormat;
        private Button m_ok;
        private Button m_cancel;

        public AppPreferences()
        {
            InitializeComponent();

            Properties.Settings settings = Properties.Settings.Default;
            m_promiscuous.Checked = settings.PromiscuousMode;
            m_nameLookups.Checked = settings.NameLookups;
            m_lowLevelFormat.SelectedIndex = settings.LowLevelHostNameFormat;
            m_conversationsFormat.SelectedIndex = settings.ConversationsHostNameFormat;
        }

        private void InitializeComponent()
        {
            m_promiscuous = new CheckBox();
            m_nameLookups = new CheckBox();
            m_lowLevelLabel = new Label();
            m_lowLevelFormat = new ComboBox();
            m_conversationsLabel = new Label();
            m_conversationsFormat = new ComboBox();
            m_ok = new Button();
            m_cancel = new Button();
            SuspendLayout();

            m_promiscuous.AutoSize = true;
            m_promiscuous.Location = new Point(12, 12);
            m_promiscuous.Name = "m_promiscuous";
            m_promiscuous.TabIndex = 0;
            m_promiscuous.Text = "Capture in promiscuous mode (all packets the adapter sees)";
            m_promiscuous.UseVisualStyleBackColor = true;

            m_nameLookups.AutoSize = true;
            m_nameLookups.Location = new Point(12, 37);
            m_nameLookups.Name = "m_nameLookups";
            m_nameLookups.TabIndex = 1;
            m_nameLookups.Text = "Look up host names";
            m_nameLookups.UseVisualStyleBackColor = true;

            m_lowLevelLabel.AutoSize = true;
            m_lowLevelLabel.Location = new Point(12, 70);
            m_lowLevelLabel.Name = "m_lowLevelLabel";
            m_lowLevelLabel.TabIndex = 2;
            m_lowLevelLabel.Text = "Low level view hosts:";

            m_lowLevelFormat.DropDownStyle = ComboBoxStyle.DropDownList;
            m_lowLevelFormat.Items.AddRange(s_hostTypes);
            m_lowLevelFormat.Location = new Point(160, 67);
            m_lowLevelFormat.Name = "m_lowLevelFormat";
            m_lowLevelFormat.Size = new Size(160, 21);
            m_lowLevelFormat.TabIndex = 3;

            m_conversationsLabel.AutoSize = true;
            m_conversationsLabel.Location = new Point(12, 99);
            m_conversationsLabel.Name = "m_conversationsLabel";
            m_conversationsLabel.TabIndex = 4;
            m_conversationsLabel.Text = "Conversations view hosts:";

            m_conversationsFormat.DropDownStyle = ComboBoxStyle.DropDownList;
            m_conversationsFormat.Items.AddRange(s_hostTypes);
            m_conversationsFormat.Location = new Point(160, 96);
            m_conversationsFormat.Name = "m_conversationsFormat";
            m_conversationsFormat.Size = new Size(160, 21);
            m_conversationsFormat.TabIndex = 5;

            m_ok.DialogResult = DialogResult.OK;
            m_ok.Location = new Point(245, 135);
            m_ok.Name = "m_ok";
            m_ok.Size = new Size(75, 23);
            m_ok.TabIndex = 6;
            m_ok.Text = "OK";
            m_ok.UseVisualStyleBackColor = true;
            m_ok.Click += new EventHandler(OnOK);

            m_cancel.DialogResult = DialogResult.Cancel;
            m_cancel.Location = new Point(326, 135);
            m_cancel.Name = "m_cancel";
            m_cancel.Size = new Size(75, 23);
            m_cancel.TabIndex = 7;
            m_cancel.Text = "Cancel";
            m_cancel.UseVisualStyleBackColor = true;

            AcceptButton = m_ok;
            CancelButton = m_cancel;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(413, 170);
            Controls.Add(m_promiscuous);
            Controls.Add(m_nameLookups);
            Controls.Add(m_lowLevelLabel);
            Controls.Add(m_lowLevelFormat);
            Controls.Add(m_conversationsLabel);
            Controls.Add(m_conversationsFormat);
            Controls.Add(m_ok);
            Controls.Add(m_cancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AppPreferences";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Preferences";
            ResumeLayout(false);
            PerformLayout();
        }

        private void OnOK(object sender, EventArgs e)
        {
            Properties.Settings settings = Properties.Settings.Default;
            settings.PromiscuousMode = m_promiscuous.Checked;
            settings.NameLookups = m_nameLookups.Checked;
            settings.LowLevelHostNameFormat = m_lowLevelFormat.SelectedIndex;
            settings.ConversationsHostNameFormat = m_conversationsFormat.SelectedIndex;
            settings.Save();
        }
    }
}
