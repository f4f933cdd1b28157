/*
 * Holds a license key string read from a one-line key file, and checks it by raising a hex
 * signature embedded in the key to the power 65537 modulo a hard-coded modulus and comparing the
 * result with the SHA-1 of the text before it. The constructor loads the file at once. Setting Key
 * rewrites the file and clears the cached verdict, so the next Valid read checks the key again.
 */
using System;
using System.Windows.Forms;
using System.Management;

namespace LayerView {
    class LicenseKey {
        public LicenseKey(string productId, int nMajorVer, string keyfile) {
            m_productId = productId;
            m_nMajorVer = nMajorVer;
            m_keyfile = keyfile;
            Load();
        }

        /// <summary>
        /// Any read failure is swallowed, leaving m_key null and m_valid at its default of 0, so
        /// Valid reports false without running the check.
        /// </summary>
        private void Load() {
            System.IO.StreamReader rd = null;
            try {
                rd = new System.IO.StreamReader(new System.IO.FileStream(m_keyfile, System.IO.FileMode.Open, System.IO.FileAccess.Read));
                m_key = rd.ReadLine();
                m_valid = -1;
            }
            catch (Exception ex) {
            }
            finally {
                try {
                    rd.Close();
                }
                catch (Exception ex) {}
            }
        }

        private void Save() {
            System.IO.StreamWriter wr = null;
            try {
                // FileMode.Create replaces the file's contents; with no catch here, write errors
                // reach the Key setter's caller.
                wr = new System.IO.StreamWriter(new System.IO.FileStream(m_keyfile, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite));
                wr.WriteLine(m_key);
                // The cache is cleared only after a successful write.
                m_valid = -1;
            }
            finally {
                try {
                    wr.Close();
                }
                catch (Exception ex) {
                }
            }
        }

        public bool Valid { 
            get {
                return IsValid();
            }
        }

        public string Key {
            get {
                return m_key;
            }

            set {
                SetKey(value);
            }
        }

        private void SetKey(string key) {
            m_key = key;
            Save();
        }

        /// <summary>
        /// m_valid is a tri-state cache: -1 unknown, 0 invalid, 1 valid.
        /// </summary>
        private bool IsValid() {
            if (m_valid < 0)
                m_valid = (sbyte)(IsValid(m_key) ? 1 : 0);
            return m_valid == 1;
        }

        public static bool IsValid(string key) {
            // The marker ";X=" plus 31 more characters end the signed text, and at least one
            // signature character must follow. For example, with the marker at index 10,
            // characters 0–43 are hashed and the signature starts at 44.
            int i = key == null ? -1 : key.LastIndexOf(";X=");
            if (i < 0 || i + 35 > key.Length)
                return false;
            string sDigest = key.Substring(0, i+34);
            string sSignature = key.Substring(i+34);
            BigInteger signature;
            try {
                signature = new BigInteger(sSignature, 16);
            } catch (FormatException) {
                return false;
            }
            BigInteger digest = new BigInteger(SHA.SHA1(sDigest), 16);
            BigInteger m = new BigInteger("aeefaca2eafc41855e927e176fc0fb2df55bfbe91dcc9021fb189d75bd5ecf51a65a0124b02c6c4f507c815d1b7c65bba92c866db835685ad8bcd43bd0b20b8fb1cfee81c6c31f8976b493a3eda0ff9a8fb415060944426e11f5e7ac6b75e7cb70a287fd6c610d4a4748a0908ea911b60df337ef825b05db2dc106d069c7bb7c96a1228272fabab5ccd4f4b353f72ec71602eda204974ca6e58a686c04a184794ebb87c71ccd8bb5ef4258fe86da6b7a487fbea523ca112862412c00b271c698f424eda9bdbba1923e0dcd2de825a70be0d9b224a051894ca99f30c3141eeb45a15a6e26fee8f97ebb1e6ef93e89c01ca1ef67840d337f82f9b89ff378784063bf76643b0b3f5aa37eafffe5aa44fdfb84e4d7c1e9631e821ae4192b8edda3a10ded1b016a0cd1fb3b421b22b892324ee57133d051522a65a4f1bd523391cdf19b124a263e3b43915f532a9429b784fef214ed47507d2254dd910c66477d832d06be7b5c33daf46770f14877b6d16d854249db737f682858bfff114e5f0438a2beb348639f22058c42f381fde689dac32e01fedb3c4e5a648710d740e121c17908b68aa90445166cee1bc8a16091de7a5235dabb06029d88942ad681bb462a0cd892f2d6a6707533e0f121d062980236dddc076b66c4b1305bae636459c179772352532705bd786fe02c8ec47274e55382ea9dea921f07b88d3960684f7d4141", 16);
            BigInteger pow = new BigInteger("65537", 10);
            // The key is accepted only when the digest's value equals signature^65537 mod m.
            BigInteger res = signature.modPow(pow, m);
            return digest.Equals(res);
        }

        /// <summary>
        /// Builds 13 bytes: four prefix characters, each truncated to a byte, then type (4 bytes),
        /// the low 2 bytes of date, spare, and random, all big-endian.
        /// </summary>
        private static byte[] ToBytes(string pfx, uint type, uint date, byte spare, ushort random) {
            byte[] ret = new byte[13];
            ret[0] = (byte)pfx[0];
            ret[1] = (byte)pfx[1];
            ret[2] = (byte)pfx[2];
            ret[3] = (byte)pfx[3];
            AddToArray(ret, type, 4, 4);
            AddToArray(ret, date, 8, 2);
            AddToArray(ret, spare, 10, 1);
            AddToArray(ret, random, 11, 2);
            return ret;
        }

        /// <summary>
        /// Writes the low nBytes of num most significant first. For example, 0x1234 with nPos 11
        /// and nBytes 2 gives ret[11]=0x12 and ret[12]=0x34.
        /// </summary>
        private static void AddToArray(byte[] ret, ulong num, int nPos, int nBytes) {
            for (int i = nPos; i < nPos+nBytes; i++)
                ret[i] = (byte)(num >> ((nBytes - 1 - i + nPos) * 8));
        }

        string m_productId;
        int m_nMajorVer;
        string m_key;
        string m_keyfile;
        sbyte m_valid;
    }
}
