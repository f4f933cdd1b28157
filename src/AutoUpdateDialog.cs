using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace LayerView
{
    /// <summary>
    /// Shows Searching until the update check has a result, then Found (with Download and Ignore
    /// this version) or NotFound.
    /// </summary>
    public class AutoUpdateDialog : Form
    {
        private Label m_text;
        private Button m_download;
        private Button m_ignore;
        private Button m_close;

        private Dictionary<string, string> m_keys;

        public AutoUpdateDialog()
        {
            InitializeComponent();
            Text = Boot.AppName + " Update";
            if (Boot.AutoUpdate.HaveUpdateResult)
                UpdateResults();
            else
                SetState(AutoUpdateDialogState.Searching);
        }

        /// <summary>
        /// Called off the UI thread when the update check ends; the change is made on the UI thread.
        /// </summary>
        public void UpdateResults()
        {
            if (InvokeRequired)
            {
                Invoke(new UpdateResultsDelegate(UpdateResults));
                return;
            }
            // AutoUpdate gives keys only for a version newer than this one.
            m_keys = Boot.AutoUpdate.UpdateKeys;
            SetState(m_keys != null ? AutoUpdateDialogState.Found : AutoUpdateDialogState.NotFound);
        }

        private void SetState(AutoUpdateDialogState state)
        {
            switch (state)
            {
                case AutoUpdateDialogState.Searching:
                    m_text.Text = "Searching for updates...";
                    break;
                case AutoUpdateDialogState.Found:
                    m_text.Text = "A new version of " + Boot.AppName + " is available: version " + Boot.ToVersionString(uint.Parse(m_keys["ver"], System.Globalization.NumberStyles.HexNumber)) +
                                  ".\n\nYou have version " + Boot.AppVersion + ".";
                    break;
                default:
                    m_text.Text = "You have version " + Boot.AppVersion + ", which is the latest version of " + Boot.AppName + ".";
                    break;
            }
            m_download.Visible = state == AutoUpdateDialogState.Found;
            m_ignore.Visible = state == AutoUpdateDialogState.Found;
        }

        private void OnClickDownload(object sender, EventArgs e)
        {
            string url;
            if (m_keys.TryGetValue("url", out url))
                LayerUtilities.GoWebPage(url);
            Close();
        }

        private void OnClickIgnore(object sender, EventArgs e)
        {
            Properties.Settings settings = Properties.Settings.Default;
            if (settings.IgnoreUpdateVersions == null)
                settings.IgnoreUpdateVersions = new System.Collections.Specialized.StringCollection();
            // The raw key, as AppForm compares it.
            settings.IgnoreUpdateVersions.Add(m_keys["ver"]);
            settings.Save();
            Close();
        }

        private void InitializeComponent()
        {
            m_text = new Label();
            m_download = new Button();
            m_ignore = new Button();
            m_close = new Button();
            SuspendLayout();

            m_text.Location = new Point(12, 12);
            m_text.Name = "m_text";
            m_text.Size = new Size(376, 60);
            m_text.TabIndex = 0;

            m_download.Location = new Point(70, 80);
            m_download.Name = "m_download";
            m_download.Size = new Size(100, 23);
            m_download.TabIndex = 1;
            m_download.Text = "Download";
            m_download.UseVisualStyleBackColor = true;
            m_download.Click += new EventHandler(OnClickDownload);

            m_ignore.Location = new Point(176, 80);
            m_ignore.Name = "m_ignore";
            m_ignore.Size = new Size(125, 23);
            m_ignore.TabIndex = 2;
            m_ignore.Text = "Ignore this version";
            m_ignore.UseVisualStyleBackColor = true;
            m_ignore.Click += new EventHandler(OnClickIgnore);

            m_close.DialogResult = DialogResult.Cancel;
            m_close.Location = new Point(307, 80);
            m_close.Name = "m_close";
            m_close.Size = new Size(81, 23);
            m_close.TabIndex = 3;
            m_close.Text = "Close";
            m_close.UseVisualStyleBackColor = true;

            CancelButton = m_close;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(400, 115);
            Controls.Add(m_text);
            Controls.Add(m_download);
            Controls.Add(m_ignore);
            Controls.Add(m_close);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AutoUpdateDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
