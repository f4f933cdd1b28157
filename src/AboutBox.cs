using System;
using System.Drawing;
using System.Windows.Forms;

namespace LayerView
{
    /// <summary>
    /// The logo, the program's name and version and the licence state. OK closes.
    /// </summary>
    public class AboutBox : Form
    {
        private PictureBox m_logo;
        private Label m_name;
        private Label m_license;
        private Button m_ok;

        public AboutBox()
        {
            InitializeComponent();
            Text = "About " + Boot.AppName;
            m_name.Text = Boot.AppName + " version " + Boot.AppVersion;
            m_license.Text = GetLicenseText();

            // The text and the button go under the logo, whatever its size.
            int y = m_logo.Bottom + 12;
            m_name.Top = y;
            m_license.Top = y + 22;
            m_ok.Top = m_license.Top + 32;
            int width = Math.Max(Math.Max(m_logo.Right, m_name.Right), Math.Max(m_license.Right, 250)) + 12;
            ClientSize = new Size(width, m_ok.Bottom + 12);
            m_ok.Left = ClientSize.Width - m_ok.Width - 12;
        }

        private static string GetLicenseText()
        {
            switch (Boot.LicenseStatus)
            {
                case LicenseStatus.Trial: return "Trial version: " + Boot.TrialDaysRemaining + " days remaining";
                case LicenseStatus.TrialExpired: return "Trial version: the trial has expired";
                case LicenseStatus.LicensedUnactivated: return "Licensed, not activated: " + Boot.ActivationDaysRemaining + " days left to activate";
                case LicenseStatus.ActivationExpired: return "Licensed, not activated: the activation period has expired";
                case LicenseStatus.LicensedActivated: return "Licensed and activated";
                default: return "The license has expired";
            }
        }

        private void InitializeComponent()
        {
            m_logo = new PictureBox();
            m_name = new Label();
            m_license = new Label();
            m_ok = new Button();
            ((System.ComponentModel.ISupportInitialize)(m_logo)).BeginInit();
            SuspendLayout();

            m_logo.Image = Properties.Resources.LayerViewLogo;
            m_logo.Location = new Point(12, 12);
            m_logo.Name = "m_logo";
            m_logo.SizeMode = PictureBoxSizeMode.AutoSize;
            m_logo.TabStop = false;

            m_name.AutoSize = true;
            m_name.Font = new Font(Font, FontStyle.Bold);
            m_name.Location = new Point(12, 0);
            m_name.Name = "m_name";
            m_name.TabIndex = 0;

            m_license.AutoSize = true;
            m_license.Location = new Point(12, 0);
            m_license.Name = "m_license";
            m_license.TabIndex = 1;

            m_ok.DialogResult = DialogResult.OK;
            m_ok.Name = "m_ok";
            m_ok.Size = new Size(75, 23);
            m_ok.TabIndex = 2;
            m_ok.Text = "OK";
            m_ok.UseVisualStyleBackColor = true;

            AcceptButton = m_ok;
            CancelButton = m_ok;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(m_logo);
            Controls.Add(m_name);
            Controls.Add(m_license);
            Controls.Add(m_ok);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AboutBox";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ((System.ComponentModel.ISupportInitialize)(m_logo)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
