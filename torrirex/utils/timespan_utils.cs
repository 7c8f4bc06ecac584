/*
 * Reads and writes durations as counts of days and hours, such as "2d5h". Output shows only whole
 * days and hours, so minutes are lost, and a zero or negative span gives an empty string.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace torrirex.utils
{
	public class timespan_utils
	{
		public timespan_utils()
		{
		}

		public static TimeSpan get_timespan(string timespan)
		{
			timespan = timespan.Replace(" ", "");

			Regex regex = new Regex("([0-9]+)([dhDH])?");
			Match m = regex.Match(timespan);
			long ticks = 0;
			long last_index = 0;
			while (m.Success)
			{
				// Each match must start where the previous one ended, and the whole text must be
				// consumed, or FormatException is thrown. Spaces are removed first, so "2d 5h"
				// reads as 2 days 5 hours, a bare "3" as 3 days, and empty text as zero.
				if (m.Index != last_index)
					throw new FormatException();
				last_index = m.Index + m.Length;
				string number = m.Groups[1].Value;
				string suffix = m.Groups[2].Value;
				switch (suffix)
				{
					case "":
					case "d":
					case "D":
						ticks += int.Parse(number) * TimeSpan.TicksPerDay;
						break;
					case "h":
					case "H":
						ticks += int.Parse(number) * TimeSpan.TicksPerHour;
						break;
					default:
						throw new FormatException(); 
				}
				m = m.NextMatch();
			}
			if (last_index != timespan.Length)
				throw new FormatException();
			return new TimeSpan(ticks);
		}

		public static string get_localized_string(TimeSpan timespan)
		{
			StringBuilder result = new StringBuilder();
			if (timespan.Days > 0)
				result.Append(timespan.Days).Append("d");
			if (timespan.Hours > 0)
				result.Append(timespan.Hours).Append("h");
			return result.ToString();
		}
	}
}
