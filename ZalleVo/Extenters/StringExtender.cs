/*
 * String helpers for fixed-width text: chunking, padding or truncating to an exact length, and
 * substrings that return short or empty results for out-of-range bounds.
 */
using System.Collections.Generic;
using Microsoft.VisualBasic;
namespace ZalleVo.Extenters
{
    public static class StringExtender
    {

        /// <summary>
        /// Runs lazily, so the exception for a chunk length below 1 appears only once enumeration
        /// starts, and never for null or empty input, which yields one empty string. Example:
        /// "abcdefg" with length 3 gives "abc", "def", "g".
        /// </summary>
        public static IEnumerable<string> SplitBy(this string pStr, int pChunkLenght, bool pTrimTrailSpace)
        {
            if (string.IsNullOrEmpty(pStr))
            {
                yield return string.Empty;
            }
            else
            {
                if (pChunkLenght < 1)
                    throw new System.ArgumentException();
                var length = pStr.Length;
                for (int i = 0; i < length; i += pChunkLenght)
                {

                    // The chunk length is only shortened on the last pass, since the next step
                    // then moves past the end.
                    if (i + pChunkLenght > length)
                        pChunkLenght = length - i;
                    if (pTrimTrailSpace)
                        yield return pStr.Substring(i, pChunkLenght).TrimEnd(' ');
                    else
                        yield return pStr.Substring(i, pChunkLenght);
                }
            }
        }

        public static string ToStrIfNull(this string astring)
        {
            if (astring == null)
            {
                return string.Empty;
            }
            else
            {
                return astring;
            }
        }

        public static string PadL(this string pStr, int pLen, string pChar)
        {
            if (pStr == null)
                pStr = "";
            // Longer input is cut to its leftmost pLen characters in both PadL and PadR;
            // Convert.ToChar throws unless pChar has exactly one character. Example: PadL("42", 5,
            // "0") gives "00042".
            if (pStr.Length > pLen)
                return Strings.Left(pStr, pLen);
            return pStr.PadLeft(pLen, System.Convert.ToChar(pChar));
        }

        public static string PadR(this string pStr, int pLen, string pChar)
        {
            if (pStr == null)
                pStr = "";
            if (pStr.Length > pLen)
                return Strings.Left(pStr, pLen);
            return pStr.PadRight(pLen, System.Convert.ToChar(pChar));
        }

        public static string ExSubstring(this string pStr, int pIndex,
                                       int pLength)
        {
            // The zero check runs before the null check, so a null string with length 0 still
            // throws; otherwise a null string comes back as null, not empty.
            if (pLength == 0)
            {
                throw new System.ArgumentOutOfRangeException("pLength",
                                                             "Should be non zero");
            }
            if (string.IsNullOrEmpty(pStr))
            {
                return pStr;
            }
            if (pIndex >= pStr.Length)
                return string.Empty;
            string str = pStr.Substring(pIndex);
            return str.Left(pLength);
        }

        public static string Left(this string pString, int pLength)
        {
            if (string.IsNullOrEmpty(pString))
                return "";
            if (pString.Length <= pLength)
            {
                return pString.Substring(0, pString.Length);
            }
            else
            {
                return pString.Substring(0, pLength);
            }
        }

    }

}
