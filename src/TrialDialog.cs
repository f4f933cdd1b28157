using System.Windows.Forms;

namespace LayerView
{
    /// <summary>
    /// Shows the trial state in an InfoDialog. Purchase opens the purchase page and Enter License
    /// Key goes to key entry; both come back to the dialog while the program is still a trial.
    /// Continue (Close once expired) ends it.
    /// </summary>
    public class TrialDialog
    {
        private AppForm m_owner;

        public TrialDialog(AppForm owner)
        {
            m_owner = owner;
        }

        public void ShowDialog()
        {
            DialogResult result;
            do
            {
                // The same day count as the menu bar: day 1 with 30 days left, expired after 30.
                bool bExpired = Boot.LicenseStatus == LicenseStatus.TrialExpired;
                int day = 31 - Boot.TrialDaysRemaining;
                string state = bExpired ? "Your " + Boot.AppName + " trial has EXPIRED."
                                        : "This is day " + day + " of your 30 day " + Boot.AppName + " trial.";
                InfoDialog dlg = new InfoDialog(
                    Boot.AppName + " Trial",
                    "{\\rtf1\\ansi\\def0{\\fonttbl{\\f0 Segoe UI;}}\\tx20\\fs18\\b " + state + "\\b0" +
                    "\\line\\line To keep using " + Boot.AppName + (bExpired ? "" : " after the trial") +
                    ", please purchase a license. If you already have a license key, click 'Enter License Key'.}",
                    new string[] { "purchase/Purchase", "license/Enter License Key", bExpired ? "close/Close" : "continue/Continue" },
                    new DialogResult[] { DialogResult.Yes, DialogResult.OK, DialogResult.Cancel });
                result = dlg.ShowDialog();
                dlg.Dispose();

                if (result == DialogResult.Yes)
                {
                    LayerUtilities.GoWebPage(Boot.WEBPAGE_PURCHASE);
                }
                else if (result == DialogResult.OK)
                {
                    m_owner.DoEnterLicenseKey();
                }
            }
            while (result != DialogResult.Cancel &&
                   (Boot.LicenseStatus == LicenseStatus.Trial || Boot.LicenseStatus == LicenseStatus.TrialExpired));
        }
    }
}
