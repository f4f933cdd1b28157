/*
 * Collects a license key either typed into a text box or read from a file picked with an open-file
 * dialog, with two panels of which only one is visible at a time. The visible panel decides where
 * GetKey reads the key from. On Apply, a trimmed, non-empty key that passes LicenseKey.IsValid is
 * stored on Boot.LicenseKey and the dialog closes with OK; any other key shows an error box and
 * keeps the dialog open.
 */
using System;
using System.Windows.Forms;

namespace LayerView
{
	public partial class EnterLicense : Form
	{
		public EnterLicense()
		{
			InitializeComponent();
			// The dialog opens on the file panel.
			ShowText(false);
		}

		string GetKey()
		{
			// A null result from reading the file passes through as null, and OnApplyLicense
			// rejects it.
			string key = (m_pText.Visible) ? m_keyText.Text : LayerUtilities.ReadTextFile(m_filePath.Text);
			return key == null ? null : key.Trim();
		}

		void OnShowFile(object sender, LinkLabelLinkClickedEventArgs e)
		{
			ShowText(false);
		}

		void ShowText(bool bShowText)
		{
			m_pText.Visible = bShowText;
			m_pFile.Visible = !bShowText;
		}

		void OnShowText(object sender, LinkLabelLinkClickedEventArgs e)
		{
			ShowText(true);
		}

		void OnBrowse(object sender, EventArgs e)
		{
			DialogResult result = m_openDialog.ShowDialog(this);
			if(result == DialogResult.OK)
				m_filePath.Text = m_openDialog.FileName;
		}

		void OnApplyLicense(object sender, EventArgs e)
		{
			string key = GetKey();
			if(key != null && key.Length > 0 && LicenseKey.IsValid(key))
			{
				LicenseKey license = Boot.LicenseKey;
				PSettings psettings = Boot.PSettings;
				// The date is set only while it is zero or negative, so a later key entry keeps
				// the first recorded ticks.
				if(psettings.LicenseDate <= 0)
					psettings.LicenseDate = DateTime.Now.Ticks;
				license.Key = key;
				DialogResult = DialogResult.OK;
				Close();
			}
			else
				MessageBox.Show(this, "The license key you entered is invalid.\n\nPlease enter a valid license key. You will find your license key attached to your purchase confirmation email. If you have purchased but do not yet have a license key, please contact us.", Boot.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
