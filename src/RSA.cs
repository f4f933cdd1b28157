using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using BigNum = System.Numerics.BigInteger;

namespace LayerView
{
    /// <summary>
    /// RSA public key operations. Text is encrypted byte by byte, each byte as one block of
    /// fixed-width hex, so that Decrypt can recover it by matching each block against the 256
    /// possible blocks of this key.
    /// </summary>
    public class RSA
    {
        private BigNum m_exponent;
        private BigNum m_modulus;
        private int m_nBlockChars;
        private Dictionary<string, byte> m_blocks;

        public RSA(string exponent, string modulusHex)
        {
            m_exponent = BigNum.Parse(exponent, CultureInfo.InvariantCulture);
            m_modulus = BigNum.Parse("0" + modulusHex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            m_nBlockChars = modulusHex.Length;
        }

        private string EncryptByte(byte by)
        {
            return ToHex(BigNum.ModPow(by, m_exponent, m_modulus)).PadLeft(m_nBlockChars, '0');
        }

        private static string ToHex(BigNum n)
        {
            string s = n.ToString("x", CultureInfo.InvariantCulture).TrimStart('0');
            return s.Length == 0 ? "0" : s;
        }

        public string Encrypt(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte by in Encoding.UTF8.GetBytes(text))
                sb.Append(EncryptByte(by));
            return sb.ToString();
        }

        /// <summary>
        /// Gives back what Encrypt was given, or fallback for text that Encrypt did not make with
        /// this key.
        /// </summary>
        public string Decrypt(string text, string fallback)
        {
            if (text == null || text.Length % m_nBlockChars != 0)
                return fallback;
            lock (this)
            {
                if (m_blocks == null)
                {
                    m_blocks = new Dictionary<string, byte>();
                    for (int i = 0; i < 256; i++)
                        m_blocks[EncryptByte((byte)i)] = (byte)i;
                }
            }
            byte[] bytes = new byte[text.Length / m_nBlockChars];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!m_blocks.TryGetValue(text.Substring(i * m_nBlockChars, m_nBlockChars), out bytes[i]))
                    return fallback;
            }
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// The hex of signature^e mod n, or null when the signature is not hex.
        /// </summary>
        public string CheckSignature(string hex)
        {
            BigNum signature;
            if (hex == null || hex.Length == 0 || !BigNum.TryParse("0" + hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out signature))
                return null;
            return ToHex(BigNum.ModPow(signature, m_exponent, m_modulus));
        }
    }
}
