/*
 * Tests whether a string is numeric after turning every comma into a period.
 */
using Microsoft.VisualBasic;
using System;

namespace ZalleVo
{
    public sealed class CSharpUtils
    {
        public static bool CSIsNumeric(string pVal)
        {           
            pVal = pVal.Replace(",", ".");
            return Information.IsNumeric(pVal);
        }
    }
}
