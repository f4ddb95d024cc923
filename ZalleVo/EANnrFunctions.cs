/*
 * Builds and checks 13-digit EAN codes. GetEannrFromVarenr forms a 12-digit base and ValidateEAN13
 * takes the first 12 digits of its input; both hand these to CalcEAN13Checkciffer, which returns
 * the single check digit as a string.
 */
namespace ZalleVo
{
    public sealed class EANnrFunctions
    {
        /// <summary>
        /// Builds a 13-digit EAN from "20", the item number's last ten digits padded left with
        /// zeros, and a check digit. A number that is not all digits, or pForceRandom, gives a random
        /// ten-digit body instead.
        /// </summary>
        public static string GetEannrFromVarenr(string pVnr, bool pForceRandom)
        {
            string vEANnr;
            string vValidationdigit;

            // IsNumeric alone accepts forms such as signs or decimal points, so the regex also
            // demands digits only; empty input fails both and takes the random branch.
            if (!Microsoft.VisualBasic.Information.IsNumeric(pVnr) || !System.Text.RegularExpressions.Regex.IsMatch(pVnr, "^[0-9]+$") || pForceRandom)
            {
                Microsoft.VisualBasic.VBMath.Randomize();
                long rndnr = System.Convert.ToInt64(Microsoft.VisualBasic.VBMath.Rnd() * 10000000000f + 1);
                pVnr = rndnr.ToString();
            }

            // Example: "123456789012" keeps its last ten digits "3456789012" and becomes the base
            // "203456789012".
            if (pVnr.Length > 10)
            {
                vEANnr = pVnr.Substring(pVnr.Length - 10, 10);
            }
            else
            {
                vEANnr = pVnr;
            }

            vEANnr = vEANnr.PadLeft(10, '0');
            vEANnr = "20" + vEANnr;

            vValidationdigit = CalcEAN13Checkciffer(vEANnr);

            return vEANnr + vValidationdigit;
        }

        /// <summary>
        /// A string that is not all digits or not exactly 13 characters gives false here and never
        /// reaches the check digit calculation.
        /// </summary>
        public static bool ValidateEAN13(string pEAN13)
        {
            if (!Microsoft.VisualBasic.Information.IsNumeric(pEAN13) || !System.Text.RegularExpressions.Regex.IsMatch(pEAN13, "^[0-9]+$"))
            {
                return false;
            }

            if (pEAN13.Length != 13)
            {
                return false;
            }

            // Compares the recomputed digit with the last character, both as strings.
            return CalcEAN13Checkciffer(pEAN13.Substring(0, 12)) == pEAN13.Substring(pEAN13.Length - 1, 1);
        }

        public static string CalcEAN13Checkciffer(string pvnr)
        {
            long vSum = 0;
            long vSum1 = 0;
            long vCheckCifferLong = 0;

            // Both checks throw a plain Exception, so callers must pass 12 characters that
            // IsNumeric accepts.
            if (!Microsoft.VisualBasic.Information.IsNumeric(pvnr))
            {
                throw new System.Exception("CalcEanCheckciffer(pvnr): pvnr er ikke numerisk");
            }

            if (pvnr.Length != 12)
            {
                throw new System.Exception("CalcEanCheckciffer(pvnr): pvnr er ikke 12 karakterer lang");
            }

            // Walks positions 12 down to 1; even positions are weighted 3 and odd ones 1, so case
            // 0 is never reached.
            for (int i = 12; i >= 1; i += -1)
            {
                switch (i)
                {
                    case 12:
                    case 10:
                    case 8:
                    case 6:
                    case 4:
                    case 2:
                    case 0:
                        {
                            vSum = (vSum + (int.Parse(pvnr.Substring(i - 1, 1)) * 3));
                            break;
                        }

                    default:
                        {
                            vSum = (vSum + int.Parse(pvnr.Substring(i - 1, 1)));
                            break;
                        }
                }
            }

            // Rounds the sum up to the next multiple of 10, and the gap is the check digit, 0 to
            // 9. Example: base "200000000001" sums 2 + 3*1 = 5, rounds up to 10 and gives check
            // digit 5.
            if ((vSum % 10) != 0)
            {
                vSum1 = vSum;
                vSum1 = vSum1 + 10;
                vSum1 = vSum1 - (vSum1 % 10);
            }
            else
            {
                vSum1 = vSum;
            }

            vCheckCifferLong = vSum1 - vSum;
            return vCheckCifferLong.ToString();
        }
    }
}
