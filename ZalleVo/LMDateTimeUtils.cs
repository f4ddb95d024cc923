/*
 * Moves a date by a fixed interval, in the direction given by the sign of a day count.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using System.Data.SqlClient;

namespace ZalleVo
{
	public class LMDateTimeUtils
	{
		public static DateTime UdregnOffsetDate(int pInterval, int pDage, DateTime pBasisDato)
		{
			int vIntervalOffset;
			vIntervalOffset = 0;
			// The expression reduces to pInterval. Example: interval 7 with pDage -10 moves back 7
			// days, while pDage 5 leaves the date unchanged.
			if (Math.Abs(pDage) > pInterval) vIntervalOffset = Math.Abs(pDage) - (Math.Abs(pDage) - pInterval);

			if (pDage >= 0)
			{
				pBasisDato = pBasisDato.AddDays(vIntervalOffset);
			}
			else
			{
				pBasisDato = pBasisDato.AddDays(vIntervalOffset * -1);
			}
			return pBasisDato;
		}
	}
}
