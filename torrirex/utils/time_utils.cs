/*
 * Parses and formats times of day in the context culture, optionally followed by a day relative to
 * a base date. localized_regex turns the culture's short time pattern into a regex, and
 * get_localized_time uses it to split input into a time prefix and a day suffix that date_offset
 * resolves against the base date. Formatting reverses this, writing the time and then
 * date_offset's phrase for the day, so get_localized_string output parses back with the same base
 * date.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace torrirex.utils
{
	#region class matcher

	class matcher
	{
		public matcher(string str)
		{
			str_ = str;
		}

		public bool match(string regex)
		{
			match_ = new Regex(regex).Match(str_);
			return match_.Success;
		}

		/// <summary>
		/// Reads the latest match, so it must only be called after match returned true.
		/// </summary>
		public string group(int index)
		{
			return match_.Groups[index].Value;
		}

		string str_;
		Match match_;
	}

	#endregion class matcher

	public class time_utils
	{
		public class date_offset
		{
			#region Constructor

			public date_offset(DateTime d)
			{
				this.base_date_ = d;
			}

			#endregion Constructor

			public DateTime parse(string date_string)
			{
				IFormatProvider info = localization_common.context_culture;
				if (date_string.Trim() != "")
				{
					matcher matcher = new matcher(date_string);

					// These patterns are unanchored and tried in this order, so text containing
					// "next day" anywhere matches; group 1 must be a plain integer or int.Parse
					// throws.
					if (matcher.match("(.*) days ago"))
					{
						return base_date_.AddDays(-int.Parse(matcher.group(1)));
					}
					if (matcher.match("next day"))
					{
						return base_date_.AddDays(1);
					}
					if (matcher.match("previous day"))
					{
						return base_date_.AddDays(-1);
					}

					return DateTime.Parse(date_string, info);
				}
				// Blank text means the base date itself.
				return base_date_;
			}

			public string to_string(DateTime time)
			{
				TimeSpan offset = time.Date - base_date_.Date;
				// Example: a time two days before the base gives "2 days ago", one day after gives
				// "next day", the same day gives "", and eight days before falls through to the
				// short date; parse recognises these same phrases.
				switch (offset.Days)
				{
					case 0: return "";
					case 1: return "next day";
					case -1: return "previous day";
					case -2:
					case -3:
					case -4:
					case -5:
					case -6:
					case -7: return string.Format("{0} days ago", -offset.Days);
					default: return string.Format("{0}", datetime_utils.get_localized_string(time.Date));
				}
			}

			#region Data members

			private DateTime base_date_;

			#endregion Data members
		}

		#region Public Methods

		public time_utils()
		{
		}
		
		public static string localized_am_designator()
        {
            return localization_common.context_culture.DateTimeFormat.AMDesignator;
        }
		public static string localized_pm_designator()
		{
            return localization_common.context_culture.DateTimeFormat.PMDesignator;
		}
		public static string localized_pattern()
		{
            return localization_common.context_culture.DateTimeFormat.ShortTimePattern;
		}

		public static string localized_regex(bool open)
		{
			return localized_regex(localization_common.context_culture, open);
		}

		public static string localized_regex(CultureInfo culture, bool open)
		{
            const string hh_ = @"(((1[0-2])|(0?[1-9])))";
            const string HH_ = @"(((2[0-3])|([01]?[0-9])))";
            const string mm_ = @"((0[0-9])|([1-5][0-9]))";
            string tt_ = string.Format(@"(({0})|({1})|({2})|({3}))",culture.DateTimeFormat.AMDesignator.ToUpper(culture), culture.DateTimeFormat.AMDesignator.ToLower(culture),culture.DateTimeFormat.PMDesignator.ToUpper(culture),culture.DateTimeFormat.PMDesignator.ToLower(culture));
            string space_ = @"\s*";
			string ts = space_ + localization_common.re_SafeString(culture.DateTimeFormat.TimeSeparator) + space_;
		    string[] parts = culture.DateTimeFormat.ShortTimePattern.Split(culture.DateTimeFormat.TimeSeparator.ToCharArray());
			string re = space_;
			foreach (string part in parts)
			{
				// The separator goes before each part except the first one that added anything,
				// because re still equals space_ until then.
				if (re != space_)
					re += ts;
            
				// The designator goes first where the pattern puts it before the hour, as in "tt h".
				int tt_at = part.ToLower().IndexOf("tt");
				// tt counts as leading only if it comes before an h or H in the same part; when
				// the part has no hour, IndexOf gives -1 and tt goes after.
				bool tt_first = tt_at > -1 && tt_at < part.ToLower().IndexOf("h");
				if (tt_first)
					re += tt_ + space_;
				if (part.IndexOf("h") > -1)
					re += hh_ + space_;
				if (part.IndexOf("H") > -1)
					re += HH_ + space_;
				if (part.ToLower().IndexOf("mm") > -1)
					re += mm_ + space_;
				if (tt_at > -1 && !tt_first)
					re += tt_ + space_;
			}
			
			// Example: "h:mm tt" splits into "h" and "mm tt", giving ^ hour : minute designator $
			// with optional whitespace around each piece. With open set, the $ is left off, so the
			// regex matches only a prefix.
			return "^" + re + (open ? "" : "$");
		}


		public static DateTime get_localized_time(string value, nullable_datetime base_date)
		{
			CultureInfo culture = localization_common.context_culture;
			return get_localized_time(culture, value, base_date);
		}

		public static DateTime get_localized_time(CultureInfo culture, string value, nullable_datetime base_date)
		{
			if ("" == value.TrimEnd())
				return DateTime.MinValue;

			Regex re = new Regex(localized_regex(culture, true));
			Match match = re.Match(value);

			// If nothing matched, match.Length is 0, so time_part is empty and DateTime.Parse
			// below throws FormatException. Example with an h:mm tt pattern: "9:30 PM next day"
			// splits into "9:30 PM " and "next day", giving 21:30 on the day after base_date.
			string time_part = value.Substring(0, match.Length);
			string date_part = value.Substring(match.Length);

			DateTime d = (new date_offset(base_date.value)).parse(date_part);

			DateTime time = DateTime.Parse(time_part, culture);
			return new DateTime(d.Year, d.Month,d.Day, time.Hour, time.Minute, time.Second);
        }

		public static string get_localized_string(DateTime value, DateTime base_date, string min_value)
		{
			if (value == DateTime.MinValue)
				return min_value;
			
			return get_localized_string(value, (nullable_datetime)base_date);
		}

		public static string get_localized_string(DateTime time, nullable_datetime base_date)
		{
			CultureInfo culture = localization_common.context_culture;
            // The date_offset phrase is prefixed with a space and then trimmed, so a same-day time
            // has no trailing space.
            return string.Format("{0}{1}", time.ToString(culture.DateTimeFormat.ShortTimePattern,culture), string.Format(" {0}", new date_offset(base_date.value).to_string(time)).TrimEnd());
        }
        public static string get_localized_string(DateTime time)
        {
            CultureInfo culture = localization_common.context_culture;
            return string.Format("{0}", time.ToString(culture.DateTimeFormat.ShortTimePattern, culture));
        }

        #endregion Public Methods
    }
}
