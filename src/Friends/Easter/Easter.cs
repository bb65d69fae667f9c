using System;

namespace Friends.Easter
{
	/// <summary>
	/// Easter lasts from Good Friday to Easter Monday.
	/// </summary>
	public static class Easter
	{
		public static bool IsEasterNow { get { return IsEaster(DateTime.Now); } }
		
		public static bool IsEaster(DateTime date)
		{
			var sunday = EasterSunday(date.Year);
			return date.Date >= sunday.AddDays(-2) && date.Date <= sunday.AddDays(1);
		}
		
		/// <summary>
		/// Easter Sunday of a year by the Gregorian computus (anonymous algorithm); 2024 gives
		/// March 31.
		/// </summary>
		static DateTime EasterSunday(int year)
		{
			int a = year % 19, b = year / 100, c = year % 100, d = b / 4, e = b % 4;
			int f = (b + 8) / 25, g = (b - f + 1) / 3, h = (19 * a + b - d - g + 15) % 30;
			int i = c / 4, k = c % 4, l = (32 + 2 * e + 2 * i - h - k) % 7;
			int m = (a + 11 * h + 22 * l) / 451;
			int month = (h + l - 7 * m + 114) / 31, day = (h + l - 7 * m + 114) % 31 + 1;
			return new DateTime(year, month, day);
		}
	}
}
