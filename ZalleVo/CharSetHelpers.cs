using System;
using System.Text;

namespace ZalleVo
{
    public class CharSetHelpers
    {

        #region [Method] ConvertToNormalizedCharset

        /// <summary>
        /// Normalizes a string and converts it to the given char set, dropping characters the char set cannot represent
        /// </summary>
        /// <param name="pToString">String</param>
        /// <param name="pToCharSet">String</param>
        /// <param name="pNormalizationForm">NormalizationForm</param>
        /// <returns>String</returns>
        public static string ConvertToNormalizedCharset(string pToString, string pToCharSet, System.Text.NormalizationForm pNormalizationForm)
        {
            // Normalizing first lets composed and decomposed forms of a character encode the same
            // way.
            pToString = pToString.Normalize(pNormalizationForm);
            // Empty replacement fallbacks drop characters the target set cannot represent instead
            // of substituting a placeholder.
            var targetEncoding = Encoding.GetEncoding(
                name: pToCharSet,
                encoderFallback: new EncoderReplacementFallback(""),
                decoderFallback: new DecoderReplacementFallback("")
            );
            // The round trip through bytes is what removes those characters from the result.
            byte[] bytes = targetEncoding.GetBytes(s: pToString);
            return targetEncoding.GetString(bytes: bytes);
        }

        #endregion

    }
}
