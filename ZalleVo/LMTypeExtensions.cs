using System.Collections.Generic;
using System.Collections;

namespace ZalleVo
{
    public static class LMTypeExtensions
    {

        /// <summary>
        /// Ud fra et hashtable returneres en liste af alle værdierne i listen
        /// </summary>
        public static List<string> ListofString(this Hashtable Input)
        {
            List<string> loRetur = new List<string>();

            // Every value must be a string, or the implicit cast in foreach throws
            // InvalidCastException. The order follows the hashtable's own order.
            foreach (string entry in Input.Values)
            {
                loRetur.Add(entry);
            }
            return loRetur;
        }

    }
}
