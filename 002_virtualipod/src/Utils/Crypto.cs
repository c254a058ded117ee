/*
 * Computes the MD5 digest of a string's UTF-8 bytes and returns it as lowercase hexadecimal text.
 */
using System;

namespace virtualipod.Utils
{
	/// <summary>
	/// Summary description for Crypto.
	/// </summary>
	public class Crypto
	{
		public Crypto()
		{
		}

		public static string EncryptString(string strToEncrypt)
		{
			System.Text.UTF8Encoding objUTF8 = new System.Text.UTF8Encoding();
			byte[] bytValue = objUTF8.GetBytes(strToEncrypt);
			byte[] bytHash;
			System.Security.Cryptography.MD5CryptoServiceProvider objMD5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
			bytHash = objMD5.ComputeHash(bytValue);
			string strHashData = "";

			for(int i=0; i<bytHash.Length; i++)
			{
				// Convert.ToString(b, 16) drops leading zeros, so a byte of 10 gives "a" and the
				// padding turns it into "0a". The sixteen digest bytes then give 32 digits.
				strHashData += (Convert.ToString(bytHash[i], 16)).PadLeft(2, '0');
			}

			return strHashData.PadLeft(32, '0');
		}

	}
}
