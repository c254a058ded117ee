/*
 * Orders grid cells holding durations such as "1 hr 5 mins 3 secs" by turning each one into a time
 * of day and comparing the results.
 */
using System;
using System.Collections;
using Infragistics.Win.UltraWinGrid;

namespace virtualipod.Utils
{
	public class LengthComparer : IComparer
	{
		internal LengthComparer() {}
		int IComparer.Compare(Object x, Object y)
		{
			
			UltraGridCell cell1 = (UltraGridCell)x;
			UltraGridCell cell2 = (UltraGridCell)y;
			String cell1Str = cell1.Value.ToString();
			String cell2Str = cell2.Value.ToString();
			const string cShort = "2000-01-01 ";
			
			// Unit words become colons and "sec" words disappear. Plural forms are replaced first
			// so that "hrs" does not leave a stray "s"; "1 hr 5 mins 3 secs" ends as "1:5:3".
			cell1Str = cell1Str.Replace("hrs", ":").Replace("hr", ":");
			cell1Str = cell1Str.Replace("mins", ":").Replace("min", ":");
			cell1Str = cell1Str.Replace("secs","").Replace("sec","");
			cell1Str = cell1Str.Replace(" ","");
			cell2Str = cell2Str.Replace("hrs", ":").Replace("hr", ":");
			cell2Str = cell2Str.Replace("mins", ":").Replace("min", ":");
			cell2Str = cell2Str.Replace("secs","").Replace("sec","");
			cell2Str = cell2Str.Replace(" ","");

			int cell1Colons = ColonCount(cell1Str);
			int cell2Colons = ColonCount(cell2Str);
			
			// Prepends "00:" until there are two colons. For example, "4 mins 20 secs" becomes
			// "4:20" and then "00:4:20".
			for (int i = 0; i < 2 - cell1Colons; i++) // add hours
			{
				cell1Str = "00:" + cell1Str;
			}
			for (int i = 0; i < 2 - cell2Colons; i++) // add hours
			{
				cell2Str = "00:" + cell2Str;
			}
			// A fixed date prefix lets DateTime.Parse read the text as a time on one day, so only
			// the time decides the order.
			cell1Str = cShort + cell1Str;
			cell2Str = cShort + cell2Str;
			DateTime dt1 = DateTime.Parse(cell1Str);
			DateTime dt2 = DateTime.Parse(cell2Str);
			return DateTime.Compare(dt1, dt2);
		}
		private int ColonCount(string sText)
		{
			int iReturn = 0;
			for (int i = 0; i < sText.Length; i++)
			{
				if (sText[i] == ':')
					iReturn++;
			}
			return iReturn;
		}
	}
}
