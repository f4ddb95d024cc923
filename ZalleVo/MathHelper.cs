/*
 * Rounds numbers with halves going away from zero, either to a number of decimals or to the
 * nearest multiple of a step. A step of zero returns the value unchanged.
 */
using System;

namespace ZalleVo
{
    public static class MathHelper
    {
        public static decimal RoundToNearest(decimal value, decimal multiple)
        {
            if (multiple == 0) return value;
            // Halves round away from zero, as in the double overload: 12.1 with multiple 5 gives 10.
            return Math.Round(value/multiple, MidpointRounding.AwayFromZero)*multiple;
        }

        public static double RoundToNearest(double value, double multiple)
        {
            if (multiple.CompareTo(0) == 0) return value;
            return Math.Round(value/multiple, MidpointRounding.AwayFromZero)*multiple;
        }

        /// <summary>
        /// Math.Round on its own rounds halves to even, so 2.5 gives 2; here 2.5 with 0 digits
        /// gives 3.
        /// </summary>
        public static double Round(double value, int digits)
        {
            return Math.Round(value, digits, MidpointRounding.AwayFromZero);
        }
        public static decimal Round(decimal value, int digits)
        {
            return Math.Round(value, digits, MidpointRounding.AwayFromZero);
        }
    }
}
