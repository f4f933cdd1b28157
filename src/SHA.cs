/*
 * Computes the SHA-1 of a string's ASCII bytes and returns it as 40 uppercase hexadecimal
 * characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace LayerView
{
	class SHA
	{

		public static string SHA1(string s)
		{
			SHA1Managed sha = new SHA1Managed();
			byte [] byHash = sha.ComputeHash(new ASCIIEncoding().GetBytes(s));
			StringBuilder sbuilder = new StringBuilder(40);
			for(int i = 0; i < byHash.Length; i++)
				sbuilder.Append(byHash[i].ToString("X2"));
			return sbuilder.ToString();
		}
	}
}
