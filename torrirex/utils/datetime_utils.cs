/*
 * Converts dates to and from text in the culture from localization_common.context_culture, using
 * the short date pattern for output, and builds a regular expression that checks input against
 * that pattern. Each parser handles blank input in its own way: null, null, or DateTime.MinValue.
 * It also strips dates to midnight, moves a time of day onto nullable_datetime.magic_day, and
 * supplies an IComparer that sorts DateTime values either way.
 */
using System;
using System.Collections;
using System.Globalization;

namespace torrirex.utils
{
	internal sealed class date_comparer : IComparer
	{
		public date_comparer(bool asc)
		{
			asc_ = asc;
		}

		bool asc_;
		#region IComparer Members

		/// <summary>
		/// Ascending compares x to y, and descending swaps the operands; any pair that is not two
		/// DateTime values, null included, throws NotSupportedException.
		/// </summary>
		public int Compare(object x, object y)
		{
			if (x is DateTime && y is DateTime)
			{
				if (asc_)
				{
					DateTime dt = (DateTime)x;
					return dt.CompareTo(y);
				}
				else
					return ((DateTime)y).CompareTo(x);
			}

			throw new NotSupportedException();
		}

		#endregion
	}

	public class datetime_utils
	{
		public static IComparer get_comparer(bool asc)
		{
			return new date_comparer(asc);
		}

		/// <summary>
		/// Returns null both for blank input and for text the culture cannot parse, so the two
		/// cases look the same to the caller; get_localized_date_or_exception reports bad text
		/// instead.
		/// </summary>
		public static DateTime? get_localized_date_or_null(string value)
		{
			if ("" == value.TrimEnd())
                return null;

            DateTime dt;
            if(DateTime.TryParse(value, localization_common.context_culture, DateTimeStyles.AllowWhiteSpaces, out dt))
            {
                return new DateTime?(dt);
            }
            return null;
		}
        /// <summary>
        /// Same parse as above, but only blank input maps to null; unparseable text throws
        /// ArgumentException naming the value.
        /// </summary>
        public static DateTime? get_localized_date_or_exception(string value)
        {
            if ("" == value.TrimEnd())
                return null;

            DateTime dt;
            if (DateTime.TryParse(value, localization_common.context_culture, DateTimeStyles.AllowWhiteSpaces, out dt))
            {
                return new DateTime?(dt);   
            }
            throw new ArgumentException(string_tools.format("'{0}' is not valid value for a date.", value));
        }

		/// <summary>
		/// Blank input becomes DateTime.MinValue, and DateTime.Parse throws FormatException on bad
		/// text.
		/// </summary>
		public static DateTime get_localized_date(string value)
		{
			if ("" == value.TrimEnd())
				return DateTime.MinValue;

			return DateTime.Parse(value, localization_common.context_culture);
		}

		/// <summary>
		/// Writes only the short date pattern, so the time of day is dropped.
		/// </summary>
		public static string get_localized_string(DateTime value)
		{
			CultureInfo culture = localization_common.context_culture;
            return value.ToString(culture.DateTimeFormat.ShortDatePattern, culture);
		}

		public static string get_localized_string(nullable_datetime value)
		{
			if (value.IsNull)
				return "";
			return get_localized_string(value.as_datetime());
		}

		/// <summary>
		/// Returns an empty string when date is null; the time is appended after a space only when
		/// both values are present, using time_utils and its short time pattern.
		/// </summary>
		public static string get_localized_string(nullable_datetime date, nullable_datetime time)
		{
			string result = "";
			
			if(date.IsNull)
				return result;
			
			result += get_localized_string(date.as_datetime());

			if (time.IsNull)
				return result;
			
			result += " " + time_utils.get_localized_string(time.as_datetime());
			
			return result;			
		}

        public static string get_localized_date_pattern()
        {
            return localization_common.context_culture.DateTimeFormat.ShortDatePattern;
        }

        public static string localized_regex
        {
            get
            {
                CultureInfo culture = localization_common.context_culture;

                const string day_of_month_ = @"(([1-2][0-9])|(3[0-1])|(0?[1-9]))";
                const string month_ = @"((1[0-2])|(0?[1-9])|([a-zA-Z][a-zA-Z][a-zA-Z]))";
                const string year_ = @"([0-9][0-9][0-9][0-9]|[0-9][0-9])";
                string ds = localization_common.re_SafeString(culture.DateTimeFormat.DateSeparator);
                // Example: the pattern "M/d/yyyy" with separator "/" splits into "M", "d" and
                // "yyyy", giving ^month/day/year$ with each piece replaced by its group; a part is
                // recognised by the letters m, d or y in either case.
                string[] parts = culture.DateTimeFormat.ShortDatePattern.Split(culture.DateTimeFormat.DateSeparator.ToCharArray());
                string re = "";
                foreach (string part in parts)
                {
                    re += ds;
                    if (part.ToLower().IndexOf("m") > -1)
                        re += month_;
                    if (part.ToLower().IndexOf("d") > -1)
                        re += day_of_month_;
                    if (part.ToLower().IndexOf("y") > -1)
                        re += year_;
                }
                
                // Every part was preceded by a separator, so the leading one is removed before
                // anchoring.
                re = re.Substring(ds.Length);

                return "^" + re + "$";
            }
        }

        public static string get_localized_day_string(DateTime date)
        {
            CultureInfo culture = localization_common.context_culture;
            return date.ToString("dddd", culture);
        }

        public static DateTime normalize_date(DateTime date)
        {
            return new DateTime(date.Year, date.Month, date.Day);
        }
        /// <summary>
        /// Keeps hour, minute and second but puts them on the day of nullable_datetime.magic_day,
        /// so times taken from different days compare by time alone; milliseconds are dropped.
        /// </summary>
        public static DateTime normalize_time(DateTime date)
        {
            DateTime d = nullable_datetime.magic_day.as_datetime();

            return new DateTime(d.Year, d.Month,d.Day, date.Hour, date.Minute, date.Second); 
        }
        public static DateTime get_current_date_only()
        {
            DateTime dt = current_datetime.now;
            return new DateTime(dt.Year, dt.Month, dt.Day);
        }
        public static DateTime get_current_magic_time()
        {
            DateTime dt = current_datetime.now;
            DateTime d = nullable_datetime.magic_day.as_datetime();

            return new DateTime(d.Year, d.Month, d.Day, dt.Hour, dt.Minute, dt.Second);
        }
	}
}
