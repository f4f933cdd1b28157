using System;
using System.Globalization;

namespace LayerView
{
    /// <summary>
    /// Arbitrary precision integer parsed from decimal or hexadecimal digits.
    /// </summary>
    public class BigInteger
    {
        private System.Numerics.BigInteger m_value;

        private BigInteger(System.Numerics.BigInteger value)
        {
            m_value = value;
        }

        /// <summary>
        /// radix is 10 or 16; a digit outside the radix throws a FormatException.
        /// </summary>
        public BigInteger(string digits, int radix)
        {
            if (digits.Length == 0)
                throw new FormatException("No digits");
            if (radix == 16)
                m_value = System.Numerics.BigInteger.Parse("0" + digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            else if (radix == 10)
                m_value = System.Numerics.BigInteger.Parse(digits, NumberStyles.None, CultureInfo.InvariantCulture);
            else
                throw new ArgumentException("Unsupported radix: " + radix);
        }

        public BigInteger modPow(BigInteger exponent, BigInteger modulus)
        {
            return new BigInteger(System.Numerics.BigInteger.ModPow(m_value, exponent.m_value, modulus.m_value));
        }

        public override bool Equals(object obj)
        {
            BigInteger other = obj as BigInteger;
            return other != null && other.m_value.Equals(m_value);
        }

        public override int GetHashCode()
        {
            return m_value.GetHashCode();
        }
    }
}
