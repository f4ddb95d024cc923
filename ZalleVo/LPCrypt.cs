/*
 * Provides a reversible string scramble and some random value helpers. Encrypt picks a random
 * start offset into the two keys. For each character it XORs in one character from each key,
 * inverts the result against 255, and appends the offset as a final character. Decrypt reads that
 * character back and runs the same step, which undoes it for codes 0 to 255. RandomPassword and
 * RandomPasswordNumber draw their bytes from a cryptographic generator.
 */
using System;
using System.Security.Cryptography;
using Microsoft.VisualBasic;

namespace ZalleVo
{
	public sealed class LPCrypt
	{
		private const string Key1 = "<ENCRYPTION_KEY1_PLACEHOLDER>";
		private const string Key2 = "<ENCRYPTION_KEY2_PLACEHOLDER>";

		public static string Encrypt(string pString)
		{
			string strEncrypted = "";
			string lString = pString;
			if (pString == null)
			{
				lString = "";
			}
			if (lString == "")
			{
				return "";
			}
			int iIndex, Index1, Index2;
			// Example: an iPosition of 5 starts Index1 at 5 and Index2 at 5 / 2 + 1 = 3, using
			// integer division.
			int iPosition = RandomNumber(1, Strings.Len(Key2));
			Index1 = iPosition;
			Index2 = Convert.ToInt32(iPosition / 2 + 1);

			for (iIndex = 1; iIndex <= pString.Length; iIndex++)
			{
				strEncrypted = strEncrypted + Strings.Chr(Convert.ToInt32(255 - ((int)Strings.Asc(pString.Substring(iIndex - 1, 1)) ^ (int)Strings.Asc(Strings.Mid(Key1.ToString(), Index1, 1)) ^ (int)Strings.Asc(Strings.Mid(Key2.ToString(), Index2, 1)))));
				Index1 = Index1 + 1;
				// Both key indexes are 1-based for Strings.Mid and wrap back to 1 independently of
				// each other.
				if (Index1 > Strings.Len(Key1))
				{
					Index1 = 1;
				}
				Index2 = Index2 + 1;
				if (Index2 > Strings.Len(Key2))
				{
					Index2 = 1;
				}
			}
			// The offset travels as the last character, so Decrypt can restart both keys at the
			// same positions.
			return strEncrypted + Strings.Chr(iPosition);
		}

		public static string Decrypt(string pString)
		{
			string strDecrypted = "";
			if (string.IsNullOrEmpty(pString))
			{
				return "";
			}
			int iIndex, Index1, Index2;
			// The trailing character is the offset written by Encrypt, and it is removed before
			// the loop.
			int iPosition = Strings.Asc(pString.Substring(pString.Length - 1, 1));
			pString = pString.Substring(0, pString.Length - 1);
			Index1 = iPosition;
			Index2 = Convert.ToInt32(iPosition / 2 + 1);


			for (iIndex = 1; iIndex <= pString.Length; iIndex++)
			{
				strDecrypted = strDecrypted + Strings.Chr(Convert.ToInt32(255 - ((int)Strings.Asc(pString.Substring(iIndex - 1, 1)) ^ (int)Strings.Asc(Strings.Mid(Key1.ToString(), Index1, 1)) ^ (int)Strings.Asc(Strings.Mid(Key2.ToString(), Index2, 1)))));
				Index1 = Index1 + 1;
				if (Index1 > Strings.Len(Key1))
				{
					Index1 = 1;
				}
				Index2 = Index2 + 1;
				if (Index2 > Strings.Len(Key2))
				{
					Index2 = 1;
				}
			}
			return strDecrypted;
		}

		public static int RandomNumber(int minvalue, int maxvalue)
		{
			VBMath.Randomize();
			if (maxvalue >= minvalue)
			{
                // Rnd returns a value in [0, 1), so the result lies in minvalue..maxvalue; for (1,
                // 10) and Rnd 0.37, 10 * 0.37 + 1 = 4.7 truncates to 4.
                return (int)Conversion.Int((maxvalue - minvalue + 1) * VBMath.Rnd() + minvalue);
			}
			else
			{
				return -1;
			}
		}

		public static string RandomPassword(int pLength)
		{
			byte[] randomBytes = new byte[pLength - 1 + 1];
			char[] chars = new char[pLength - 1 + 1];
			int iRndGen;
			char[] allowedCharacters = "0123456789".ToCharArray();

			RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();

			rng.GetBytes(randomBytes);
			rng.Dispose();

			for (int i = 0; i <= pLength - 1; i++)
			{
				// Each byte maps to one of 72 slots; for example, byte 200 gives 200 % 72 = 56, so
				// 97 + 56 - 36 yields 'u'.
				iRndGen = Convert.ToInt32(randomBytes[i] % 72);

				// 0-9 are the first 10 characters in the range
				if (iRndGen < 10)
				{
					chars[i] = Convert.ToChar(Convert.ToUInt16(48 + iRndGen));
				}
				// A-Z follow 0-9
				else if (iRndGen < 36)
				{
					chars[i] = Convert.ToChar(Convert.ToUInt16(65 + iRndGen - 10));
				}
				// a-z
				else if (iRndGen < 62)
				{
					chars[i] = Convert.ToChar(Convert.ToUInt16(97 + iRndGen - 36));
				}
				// digits "0123456789" are in positions 62 through 71
				else
				{
					chars[i] = allowedCharacters[iRndGen - 62];
				}

				// A lowercase or uppercase L is replaced by the first character of
				// GetRandomNumber(0, 9) as text.
				if (chars[i] == 'l' | chars[i] == 'L')
				{
					chars[i] = LPFunctions.GetRandomNumber(0, 9).ToString()[0];
				}

			}
			// a little unorthodox, but works :)
			// it is far simpler than using a StringBuilder
			return new string(chars);
		}

		public static string RandomPasswordNumber(int pLength)
		{
			string strPassword;

			byte[] randomBytes = new byte[4];
			RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
			rng.GetBytes(randomBytes);
			// The starting value always has six digits, 100000 to 999999. Shorter lengths are cut
			// from it, and longer ones get random digits prepended, so a pLength of 8 adds two.
			int tmp = (int)(BitConverter.ToUInt32(randomBytes, 0) % 900000U) + 100000;
			strPassword = tmp.ToString();
            while (strPassword.Length < pLength)
            {
                rng.GetBytes(randomBytes);
                strPassword = (BitConverter.ToUInt32(randomBytes, 0) % 10U).ToString() + strPassword;
            }
            rng.Dispose();
			strPassword = strPassword.Substring(0, pLength);
			return strPassword;
		}
	}
}
