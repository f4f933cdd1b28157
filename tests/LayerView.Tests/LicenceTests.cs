using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace LayerView.Tests
{
    public class LicenceTests
    {
        public LicenceTests() { TestSupport.Start(); }

        static readonly string StoreFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "lvp.bin");

        static RSA Key(string name)
        {
            return (RSA)typeof(PSettings).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>
        /// Empties PSettings' three stores, as on a machine LayerView never ran on.
        /// </summary>
        static void ClearStores()
        {
            File.Delete(StoreFile);
            Properties.Settings.Default.Protected = "";
            Properties.Settings.Default.Save();
            Registry.CurrentUser.DeleteSubKeyTree("Software\\ProtectedLV", false);
        }

        [Fact]
        public void AnInvalidKeyIsRefused()
        {
            string keyFile = Path.GetTempFileName();
            File.WriteAllText(keyFile, "LV-0001;X=" + new string('0', 31) + "abcdef\r\n");
            AppForm form = TestSupport.NewAppForm();
            Form refusal = null;
            bool stayedOpen = false;
            TestSupport.WithModal(() => { form.DoEnterLicenseKey(); return 0; }, dialog =>
            {
                TestSupport.Control<TextBox>(dialog, "m_filePath").Text = keyFile;
                TestSupport.WithModal(() => { TestSupport.Control<Button>(dialog, "m_applyLicense").PerformClick(); return 0; },
                    box => { refusal = box; box.Close(); });
                stayedOpen = dialog.Visible;
                dialog.Close();
            });

            Assert.NotNull(refusal);
            Assert.True(stayedOpen);
            Assert.Null(Boot.LicenseKey.Key);
            Assert.Equal(LicenseStatus.Trial, Boot.LicenseStatus);
        }

        [Fact]
        public void LicenseKeyRefusesEachMalformedShape()
        {
            Assert.False(LicenseKey.IsValid("LV-0001-no-signature"));
            Assert.False(LicenseKey.IsValid("LV;X=" + new string('0', 31)));
            Assert.False(LicenseKey.IsValid("LV;X=" + new string('0', 31) + "1"));
            Assert.False(LicenseKey.IsValid("LV;N=Test User;X=1234567890123456789012345678901signature-not-hex"));
        }

        [Fact]
        public void BigIntegerReadsBothRadixesAndRefusesForeignDigits()
        {
            Assert.Equal(new BigInteger("255", 10), new BigInteger("ff", 16));
            Assert.Equal(new BigInteger("4", 10), new BigInteger("3", 10).modPow(new BigInteger("4", 10), new BigInteger("7", 10)));
            Assert.Throws<FormatException>(() => new BigInteger("fg", 16));
            Assert.Throws<FormatException>(() => new BigInteger("1a", 10));
        }

        [Fact]
        public void AFreshInstallIsInTrialUntilDayThirty()
        {
            try
            {
                ClearStores();
                TestSupport.SetBoot("s_psettings", new PSettings());
                Assert.Equal(LicenseStatus.Trial, Boot.LicenseStatus);
                Assert.Equal(30, Boot.TrialDaysRemaining);

                Boot.PSettings.InstallDate = DateTime.Now.AddDays(-30.5).Ticks;
                Assert.Equal(0, Boot.TrialDaysRemaining);
                Assert.Equal(LicenseStatus.TrialExpired, Boot.LicenseStatus);
            }
            finally
            {
                ClearStores();
                TestSupport.SetBoot("s_psettings", new PSettings());
            }
        }

        [Fact]
        public void InstallDatesSurviveARestart()
        {
            ClearStores();
            PSettings first = new PSettings();
            first.LicenseDate = first.InstallDate + 7;
            Properties.Settings.Default.Reload();

            PSettings second = new PSettings();
            Assert.Equal(first.InstallDate, second.InstallDate);
            Assert.Equal(first.InstallDate + 7, second.LicenseDate);
        }

        [Fact]
        public void AnEditedStoreIsIgnored()
        {
            try
            {
                ClearStores();
                long installed = new PSettings().InstallDate;
                string earlier = "i=" + DateTime.Now.AddDays(-20).Ticks + "\nl=0\na=";
                File.WriteAllText(StoreFile, Key("KEY_REG").Encrypt(earlier));
                string kept = Properties.Settings.Default.Protected;
                Properties.Settings.Default.Protected = (kept[0] == '0' ? "1" : "0") + kept.Substring(1);
                Assert.Equal(installed, new PSettings().InstallDate);

                // The same earlier date written with the file's own key is taken.
                File.WriteAllText(StoreFile, Key("KEY_FILE").Encrypt(earlier));
                Assert.True(new PSettings().InstallDate < installed);
            }
            finally
            {
                ClearStores();
            }
        }

        [Fact]
        public void RsaDecryptGivesBackOnlyItsOwnText()
        {
            RSA key = Key("KEY_FILE");
            string made = key.Encrypt("i=1\né");
            Assert.Equal("i=1\né", key.Decrypt(made, "fallback"));
            Assert.Equal("fallback", key.Decrypt(Key("KEY_APPS").Encrypt("i=1\né"), "fallback"));
            Assert.Equal("fallback", key.Decrypt(made.Substring(1), "fallback"));
            Assert.Null(key.CheckSignature("not hex"));
            Assert.Equal("1", key.CheckSignature("1"));
        }
    }
}
