/*
 * Formats sizes, time spans, lengths, dates and identifiers as short readable text. The size
 * overloads divide by powers of 1000 and switch unit once a value reaches a tenth of the next
 * unit. The time formatter also reports how long its label should hold, and the file-name
 * formatter builds on the capital-splitting helper.
 */
using Velletra.Base.Core;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Velletra.Base.Core
{
	public static class PrettyString
	{
		public static string ToPrettySize(this int value)
		{
			string isNeg = value < 0 ? "-" : "";
			value = System.Math.Abs(value);

			// A unit applies from a tenth of it upward, so 500 gives 0.5, which TrimStart turns
			// into .5 KB; values under 100 get no unit.
			if (value >= 100000000)
				return isNeg + (value / 1000000000f).ToString("F1").TrimStart('0') + " GB";
			if (value >= 100000)
				return isNeg + (value / 1000000f).ToString("F1").TrimStart('0') + " MB";
			if (value >= 100)
				return isNeg + (value / 1000f).ToString("F1").TrimStart('0') + " KB";
			return isNeg + value.ToString("F1").TrimStart('0');
		}

		public static string ToPrettySize(this long value)
		{
			// Zero is answered directly as 0 KB; other values use the int overload's thresholds,
			// extended up to exabytes.
			if (value.Equals(0L))
				return "0 KB";

			string isNeg = value < 0L ? "-" : "";
			value = System.Math.Abs(value);

			if (value >= 100000000000000000)
				return isNeg + (value / 1e18f).ToString("F1").TrimStart('0') + " EB";
			if (value >= 100000000000000)
				return isNeg + (value / 1e15f).ToString("F1").TrimStart('0') + " PB";
			if (value >= 100000000000)
				return isNeg + (value / 1e12f).ToString("F1").TrimStart('0') + " TB";
			if (value >= 100000000)
				return isNeg + (value / 1e9f).ToString("F1").TrimStart('0') + " GB";
			if (value >= 100000)
				return isNeg + (value / 1e6f).ToString("F1").TrimStart('0') + " MB";
			if (value >= 100)
				return isNeg + (value / 1e3f).ToString("F1").TrimStart('0') + " KB";
			return isNeg + value.ToString("F1").TrimStart('0');
		}

		// Will print in the style 1.3 KB, which is somewhat undesirable, but eh
		public static string ToPrettySize(this float value)
		{
			string isNeg = value < 0 ? "-" : "";
			value = System.Math.Abs(value);

			if (value >= 100000000000)
				return isNeg + (value / 1000000000000).ToString("F1").TrimStart('0') + " TB";
			if (value >= 100000000)
				return isNeg + (value / 1000000000).ToString("F1").TrimStart('0') + " GB";
			if (value >= 100000)
				return isNeg + (value / 1000000).ToString("F1").TrimStart('0') + " MB";
			if (value >= 100)
				return isNeg + (value / 1000).ToString("F1").TrimStart('0') + " KB";
			return isNeg + value.ToString("F1").TrimStart('0');
		}

		// Produces 'X years (ago)'
		public static string ToPrettyTimeOffset(this TimeSpan ts, out double secondsUntilChange)
		{
			// A negative span is in the past and gets the ago suffix; everything below works on
			// the absolute duration.
			string isNeg = ts.CompareTo(TimeSpan.Zero) < 0 ? " ago" : "";
			var val = ts.Duration();

			if(val.Days > 730)
			{
				// Whole years come from integer division and the break is the next multiple of 365
				// days: 800 days gives 2 years with the break at 1095 days.
				double cday = (val.Days / 365) * 365 + 365;
				TimeSpan nextBreak = TimeSpan.FromDays(cday);
				secondsUntilChange = (nextBreak - val).TotalSeconds;

				return $"{val.Days / 365} years{isNeg}";
			}
			else if (val.Days > 365)
			{
				double cday = 365 * 2 + 1;
				TimeSpan nextBreak = TimeSpan.FromDays(cday);
				secondsUntilChange = (nextBreak - val).TotalSeconds;

				return $"1 year{isNeg}";
			}
			else if (val.Days > 1)
			{
				// From 2 to 365 days the label counts whole days, and the break is the start of
				// the next day.
				double cday = val.Days + 1;
				TimeSpan nextBreak = TimeSpan.FromDays(cday);
				secondsUntilChange = (nextBreak - val).TotalSeconds;

				return $"{val.Days} days{isNeg}";
			}
			else if ((int)val.TotalHours > 1)
			{
				// Spans under two days but of at least two whole hours land here, so 30 hours
				// reads 30 hours rather than 1 day.
				double chour = (int)(val.TotalHours + 1);
				TimeSpan nextBreak = TimeSpan.FromHours(chour);
				secondsUntilChange = (nextBreak - val).TotalSeconds;

				return $"{(int)val.TotalHours} hours{isNeg}";
			}
			else if ((int)val.TotalMinutes > 1)
			{
				double cmin = (int)(val.TotalMinutes + 1);
				TimeSpan nextBreak = TimeSpan.FromMinutes(cmin);
				secondsUntilChange = (nextBreak - val).TotalSeconds;

				return $"{(int)val.TotalMinutes} minutes{isNeg}";
			}
			else if (val.TotalSeconds > 10)
			{
				// Seconds round up to a multiple of five: 12.3 s gives (12+4)/5*5 = 15 seconds,
				// with the break set at 20 s, leaving 7.7 s.
				int nsec = ((int)val.TotalSeconds+4) / 5 * 5;
				TimeSpan nextBreak = TimeSpan.FromSeconds(nsec + 5);
				secondsUntilChange = (nextBreak - val).TotalSeconds;

				return $"{nsec} seconds{isNeg}";
			}
			else
			{
				// Up to ten seconds reads as now, with the break at 10 s.
				TimeSpan nextBreak = TimeSpan.FromSeconds(10);
				secondsUntilChange = (nextBreak - val).TotalSeconds;

				return $"now";
			}
		}

		public static string ToPrettyLength(this float meters, bool useFreedomUnits)
		{
			string isNeg = meters < 0 ? "-" : "";
			meters = System.Math.Abs(meters);

			if (useFreedomUnits)
			{
				// Anything under a thousandth of an inch prints as 0 ft with no sign; otherwise
				// the unit is picked by size, so 2 m gives 6.562 ft.
				if (meters.Equals(0f) || meters / 0.0254 < 1e-3f)
					return $"0 ft";
				if (meters >= 1609.34f)
					return $"{isNeg}{meters / 1609.34f:f3} mi";
				if (meters >= 0.3048f)
					return $"{isNeg}{meters / 0.3048:f3} ft";
				else
					return $"{isNeg}{meters / 0.0254:f3} in";
			}

			// Below a thousandth of a millimetre prints 0 m, and 0.5 m falls through to 50.000 cm.
			if (meters.Equals(0f) || meters * 1000 < 1e-3f)
				return $"0 m";
			if (meters >= 1000)
				return $"{isNeg}{meters / 1000f:f3} km";
			if (meters >= 1)
				return $"{isNeg}{meters:f3} m";
			if (meters >= 0.01f)
				return $"{isNeg}{meters * 100:f3} cm";
			// don't even try to go micrometers...
			return $"{isNeg}{meters * 1000:f3} mm";
		}

		public static string ToPrettyDay(DateTime localTime)
		{
			return ToPrettyDay(localTime, DateTime.Now);
		}

		public static string ToPrettyDay(DateTime localTime, DateTime localNow)
		{
			// Only the calendar dates are compared, so the time of day never matters.
			if (localTime.Date.CompareTo(localNow.Date) == 0)
				return "Today";

			if (localTime.Date.CompareTo(localNow.Date.Subtract(new TimeSpan(1, 0, 0, 0))) == 0)
				return "Yesterday";

			// Dates within the last six days, and any later date, print as the weekday name; names
			// follow the current culture.
			if (localTime.Date.CompareTo(localNow.Date.Subtract(new TimeSpan(6, 0, 0, 0))) >= 0)
				return localTime.ToString("dddd");

			// Month and day for all other dates, plus the year if it is not this one
			if (localTime.Year == localNow.Year)
				return localTime.ToString("MMMM d");

			return localTime.ToString("MMMM d yyyy");
		}

		public static string WithSpacesBeforeCapitals(this string text)
		{
			if (string.IsNullOrWhiteSpace(text))
				return string.Empty;

			var newText = new System.Text.StringBuilder(text.Length * 2);
			newText.Append(text[0]);
			for (int i = 1; i < text.Length; i++)
			{
				// A space goes before a capital that follows a character that is neither a space
				// nor a capital, or before the last capital of a run when a lower-case letter
				// follows, so XMLFileName becomes XML File Name.
				if (char.IsUpper(text[i]))
				{
					// Space after a lower case letter, or before the last capital of an acronym
					if ((text[i - 1] != ' ' && !char.IsUpper(text[i - 1])) ||
						(char.IsUpper(text[i - 1]) && i < text.Length - 1 && !char.IsUpper(text[i + 1])))
						newText.Append(' ');
				}
				newText.Append(text[i]);
			}

			return newText.ToString();
		}

		// Split capitals and capitalize the first letter
		public static string ToPrettyFileName(this string fileName)
		{
			// Filename => file name, remove ext
			var prettyName = WithSpacesBeforeCapitals(System.IO.Path.GetFileNameWithoutExtension(fileName));
			// For myFileName.txt the extension is dropped, the words split to my File Name, then
			// the first letter is capitalised to My File Name.
			if (prettyName.Length == 0)
				return prettyName;
			prettyName = char.ToUpper(prettyName[0]) + prettyName.Substring(1);

			return prettyName;
		}

		public static string ToCamelCase(this string txt)
		{
			if (string.IsNullOrWhiteSpace(txt))
				return "";

			// Longer strings get only their first character lower-cased; a one-character string is
			// upper-cased instead.
			if (txt.Length == 1)
				return txt.ToUpper();

			return $"{char.ToLower(txt[0])}{txt.Substring(1)}";
		}
	}
}
