using System;
using Microsoft.Win32;
using System.IO;
#pragma warning disable 1591

namespace LayerView {
    internal class PSettings {
        private static readonly RSA KEY_REG = new RSA("65537", "d44551c30fd67da5e1297b29353a32d22af5e657cfc5ac4dd1159e757d047cae6d311660d53b3b6fb75baf59fd2499ab77b5caaaf85fc553b35c66f079d6a3a5");
        private static readonly RSA KEY_FILE = new RSA("65537", "d50c190be6d49dec2b47eec9582f36f25d8baad5b5d205e46c3702ff37f807073cdf40e213c3d63477e7a09b650174fa2d28764db94756a1201b66149dea60b7");
        private static readonly RSA KEY_APPS = new RSA("65537", "bea41d31716d767d1b61a2f8efb720b8ced1c5f0a68a87990759594312900f2a67ff5602f7532e15be17c28c91564690927db31c8c5a0b8401ec93df9d42a5a9");

        private long m_lInstall;
        private long m_lLicense;
        private string m_actKey;

        public PSettings() {
            LoadSettings();
            SaveSettings();
        }

        private void LoadSettings() {
            //load settings
            String sTmp = GetFromRegistry();
            String sTrusted = GetFromFile();
            String sTrusted2 = GetFromAppSettings();
            long lInstall = GetEarliest(new long[] { ToLong(GetKey(sTmp, "i")), ToLong(GetKey(sTrusted, "i")), ToLong(GetKey(sTrusted2, "i")), DateTime.Now.Ticks });
            long lLicense = GetEarliest(new long[] { ToLong(GetKey(sTmp, "l")), ToLong(GetKey(sTrusted, "l")), ToLong(GetKey(sTrusted2, "l")) });
            string sActKey = GetKey(sTmp, "a");
            string sa2 = GetKey(sTrusted, "a");
            string sa3 = GetKey(sTrusted2, "a");
            string sKey = (sActKey != null && sActKey.Equals(sa2) && sActKey.Equals(sa3) ? sActKey : null);
            //store settings in member variables
            m_lInstall = lInstall;
            m_lLicense = lLicense;
            m_actKey = sKey;
        }

        private void SaveSettings() {
            //serialize the settings
            String s = "i=" + m_lInstall + "\nl=" + m_lLicense + "\na=" + m_actKey;
            SaveToFile(s);
            SaveToRegistry(s);
            SaveToAppSettings(s);
        }


        public long InstallDate {
            get { return m_lInstall; }
            set { m_lInstall = value; SaveSettings(); }
        }
        public long LicenseDate {
            get { return m_lLicense; }
            set { m_lLicense = value; SaveSettings(); }
        }
        public String ActivationKey {
            get { return m_actKey; }
            set { m_actKey = value; SaveSettings(); }
        }

        private static long GetEarliest(long[] lDates) {
            long lMin = 0;
            for (int i = 0; i < lDates.Length; i++) {
                lMin = (lDates[i] == 0 ? lMin : Math.Min(lDates[i], (lMin == 0 ? lDates[i] : lMin)));
            }
            return lMin;
        }

        private static long ToLong(string s) {
            try {
                return Int64.Parse(s);
            }
            catch (Exception) { }
            return 0;
        }

        private static string GetKey(string kv, string key) {
            StringTokenizer st = (kv == null ? null : new StringTokenizer(kv, "\r\n"));
            while (st != null && st.HasMoreTokens()) {
                string token = st.GetNextToken().Trim();
                if (token.StartsWith(key + "=")) {
                    return token.Substring(key.Length + 1);
                }
            }
            return null;
        }

        private string GetFromFile() {
            //first, try loading settings from file
            string sLVPFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "lvp.bin");
            string sTrusted = LayerUtilities.ReadTextFile(sLVPFile);
            if (sTrusted != null) {
                sTrusted = KEY_FILE.Decrypt(sTrusted, "");
                return sTrusted;
            }
            return null;
        }

        private void SaveToFile(String s) {
            string sLVPFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "lvp.bin");
            LayerUtilities.WriteTextFile(sLVPFile, KEY_FILE.Encrypt(s));
        }

        private string GetFromAppSettings() {
            String sTrusted = LayerView.Properties.Settings.Default.Protected;
            if (sTrusted != null && !"".Equals(sTrusted.Trim())) {
                sTrusted = KEY_APPS.Decrypt(sTrusted, "");
                return sTrusted;
            }
            return null;
        }

        private void SaveToAppSettings(String s) {
            LayerView.Properties.Settings.Default.Protected = KEY_APPS.Encrypt(s);
            LayerView.Properties.Settings.Default.Save();
        }

        private string GetFromRegistry() {
            RegistryKey rk = null;
            try {
                rk = Registry.CurrentUser.OpenSubKey("Software\\ProtectedLV");
                String sTmp = (String)rk.GetValue("Protected");
                if (sTmp != null) {
                    sTmp = KEY_REG.Decrypt(sTmp, "");
                    return sTmp;
                }
            }
            catch (Exception) {
            }
            finally {
                try { rk.Close(); }
                catch (Exception) { }
            }
            return null;
        }

        private void SaveToRegistry(String s) {
            RegistryKey rk = null;
            try {
                rk = Registry.CurrentUser.CreateSubKey("Software\\ProtectedLV");
                rk.SetValue("Protected", KEY_REG.Encrypt(s), RegistryValueKind.String);
            }
            catch (Exception) {
            }
            finally {
                try { rk.Close(); }
                catch (Exception) { }
            }
        }
    }
}
