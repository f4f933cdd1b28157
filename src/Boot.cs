/*
 * Entry point and static holder of app-wide services: settings, license key, saved packet filters,
 * packet colours, reverse-DNS resolver and auto-update. Main creates all of these before it builds
 * the main form, so the static accessors return them from then on; before Main they return null.
 * It also formats the packed version number and derives license status from the license key, the
 * stored activation key and elapsed days.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace LayerView
{
	internal static class Boot
	{
        public static readonly string
        WEBPAGE_MANUAL = "http://www.vendor.example/support/manual";

        public static readonly string
        WEBPAGE_PURCHASE = "http://www.vendor.example/purchase.php";

        public static readonly string
        WEBPAGE_FAQ_DRIVERPROBLEM = "http://www.vendor.example/support/manual/faq.php#driverproblem";

        public static readonly string
        WEBPAGE_LICENSEACTIVATE = "http://www.vendor.example/activate.php";

		#region Application Info
		public static string AppName
		{
			get { return "LayerView"; }
		}
		public static string AppVersion
		{
			get { return ToVersionString(AppVersionInt); }
		}
        public static uint AppVersionInt
        {
            // Packs major in the top byte, minor in the next byte and build in the low 16 bits:
            // 1<<24 | 11<<16 | 1003.
            get { return 1 << 24 | 11 << 16 | 1003; }
        }
		internal static string ToVersionString(uint nV)
		{
            // Reverses the packing; for the value above it gives "1.11.1003", with minor padded to
            // 2 digits and build to 4.
            return string.Format("{0:D}.{1:D2}.{2:D4}", nV >> 24, (nV >> 16) & 0xFF, nV & 0xFFFF);
		}
        #endregion

        public static LicenseKey LicenseKey
        {
            get { return s_licenseKey; }
        }

        public static PacketFilters PacketFilters
        {
            get { return s_packetFilters; }
        }

        public static PacketColours PacketColours
        {
            get { return s_packetColours; }
        }

        public static RDNSResolver RDNSResolver
        {
            get { return s_rdnsResolver; }
        }

		public static AutoUpdate AutoUpdate
		{
			get { return s_autoUpdate; }
		}

        public static PSettings PSettings
        {
            get { return s_psettings; }
        }
        /// <summary>
        /// Forwards to the main form; valid only after Main has created it.
        /// </summary>
        public static void UpdatePacketFilters()
        {
            s_appForm.UpdatePacketFilters();
        }

        public static int TrialDaysRemaining
        {
            // Whole days since InstallDate (stored in ticks) are subtracted from 30 with integer
            // division. After 10.5 days it gives 20, and it goes to zero or below after 30 days.
            get { return 30 - (int)((DateTime.Now.Ticks - s_psettings.InstallDate) / TimeSpan.TicksPerDay); }
        }

        public static int ActivationDaysRemaining
        {
            get { return 30 - (int)((DateTime.Now.Ticks - s_psettings.LicenseDate) / TimeSpan.TicksPerDay); }
        }

        /// <summary>
        /// An invalid key means trial or expired trial. A valid key counts as activated when the
        /// stored activation key is non-empty and ends the license key; otherwise a 30-day
        /// activation window from LicenseDate applies.
        /// </summary>
        public static LicenseStatus LicenseStatus
        {
            get
            {
                if(!s_licenseKey.Valid)
                {
                    if(TrialDaysRemaining > 0)
                        return LayerView.LicenseStatus.Trial;
                    return LayerView.LicenseStatus.TrialExpired;
                }
                string  activationKey   = s_psettings.ActivationKey;
                string  key             = s_licenseKey.Key;
                if(activationKey != null && !activationKey.Equals("") && key != null && key.EndsWith(activationKey))
                    return LayerView.LicenseStatus.LicensedActivated;
                if(ActivationDaysRemaining > 0)
                    return LayerView.LicenseStatus.LicensedUnactivated;
                return LayerView.LicenseStatus.ActivationExpired;
            }
        }

        private static PacketFilters    s_packetFilters;
        private static PacketColours    s_packetColours;
        private static RDNSResolver     s_rdnsResolver;
        private static LicenseKey       s_licenseKey;
        private static AutoUpdate       s_autoUpdate;
        private static PSettings        s_psettings;

        private static AppForm          s_appForm;
		// The main entry point for the application.
		[STAThread]
		static void Main(string[] args)
		{
            s_psettings         = new PSettings();
            // The key file sits in the user's roaming application-data folder.
            s_licenseKey        = new LicenseKey("LV", 1,
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "lvkey.txt"));
            s_packetFilters     = new PacketFilters();
            s_packetColours     = new PacketColours();
            s_rdnsResolver      = new RDNSResolver();
			s_autoUpdate		= new AutoUpdate();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            s_appForm               = new AppForm();

            // The first command-line argument is loaded as a file before the message loop starts.
            if(args.Length > 0)
                s_appForm.LoadFile(args[0]);

            Application.Run(s_appForm);
		}
	}
}
