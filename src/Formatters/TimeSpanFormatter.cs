/*
 * Prints a span in one unit chosen by size: milliseconds under a second, seconds under a minute,
 * and so on up to days, with two decimals, or four for milliseconds; e.g. 90 seconds gives "1.50
 * minutes".
 */
using System;

namespace RenlaVan.Utilities.Formatters
{
	public static class TimeSpanFormatter
	{
		public static string Format(this TimeSpan timeSpan)
		{
			string formatted;

			if(timeSpan.Ticks == 0)
			{
				formatted = "0 ms";
			}
			else if(timeSpan.TotalSeconds < 1)
			{
				// Negative spans also land here, since their totals are below one second.
				formatted = $"{timeSpan.TotalMilliseconds:N4} ms";
			}
			else if(timeSpan.TotalMinutes < 1)
			{
				formatted = $"{timeSpan.TotalSeconds:N2} seconds";
			}
			else if(timeSpan.TotalHours < 1)
			{
				formatted = $"{timeSpan.TotalMinutes:N2} minutes";
			}
			else if(timeSpan.TotalDays < 1)
			{
				formatted = $"{timeSpan.TotalHours:N2} hours";
			}
			else
			{
				formatted = $"{timeSpan.TotalDays:N2} days";
			}

			return formatted;
		}
	}
}
