/*
 * Tests text conversion helpers: the dp_parser notation for arrays, tuples and dictionaries, type
 * conversion, culture-dependent date, time and duration strings, HTML text breaking,
 * application-rooted paths, nullable wrapper types and values_helper. The constructor switches the
 * thread culture to en-US and Dispose restores the saved one, so the expected strings assume en-US
 * formatting whatever the machine's settings are.
 */
using System;
using System.Collections.Specialized;
using System.Data.SqlTypes;
using System.Globalization;
using System.Threading;
using torrirex.utils;
using torrirex.utils.dp;
using Xunit;

namespace torrirex.tests
{
  public class text_values_tests : IDisposable
  {
    /// <summary>
    /// Captured when the instance is created, before the constructor changes the culture; xUnit
    /// creates one instance per test, so each test restores the culture it found.
    /// </summary>
    private readonly CultureInfo culture_ = Thread.CurrentThread.CurrentCulture;

    public text_values_tests()
    {
      Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
    }

    public void Dispose()
    {
      Thread.CurrentThread.CurrentCulture = culture_;
    }

    [Fact]
    public void dp_parser_prints_and_parses_arrays_and_tuples()
    {
      // Arrays print in brackets and tuples in parentheses, with items joined by commas and no
      // spaces; null prints as nothing, hence the empty slot before (1,2).
      Assert.Equal("[1,two,,(1,2)]", dp_parser.to_string(new object[] { 1, "two", null, new tuple(1, 2) }));
      object parsed = dp_parser.parse("[1, 2, (3, 4)]");
      Assert.Equal("[1,2,(3,4)]", dp_parser.to_string(parsed));
      // Parsed items come back as strings, so the 3 is "3" and not an int.
      Assert.Equal("3", ((tuple)((object[])parsed)[2])[0]);
      Assert.Null(dp_parser.parse("  "));
      // A bare word with no bracket or parenthesis around it is not accepted.
      Assert.Throws<NotSupportedException>(() => dp_parser.parse("bare"));
      var dictionary = new ListDictionary { { "a", 1 }, { "secret", "x" }, { "b", 2 } };
      // Keys named in the last argument are left out, so "secret" does not appear; with these
      // flags the values are quoted.
      Assert.Equal("{a: \"1\",b: \"2\"}", dp_parser.to_string(dictionary, false, false, 0, new[] { "secret" }));
      // Any object can be printed by its properties: the anonymous type's d becomes a key, and
      // here, with the first flag true, the value comes out unquoted.
      Assert.Equal("{d: 1.5}", dp_parser.to_string(new { d = 1.5m }, true, false, 0));
    }

    [Fact]
    public void converter_uses_type_converters_and_registered_ones()
    {
      // Strings are converted through type converters, and nullable_int converts as well; a null
      // source gives a null nullable_int rather than an error.
      Assert.Equal(42, converter.to(typeof(int), "42"));
      Assert.Equal(new nullable_int(7), converter.to(typeof(nullable_int), "7"));
      Assert.True(((nullable_int)converter.to(typeof(nullable_int), null)).IsNull);
      // An object that has no conversion to Version raises conversion_error.
      Assert.Throws<conversion_error>(() => converter.to(typeof(Version), new object()));
      // SQL nulls map to the target's empty value: an empty string for string and null for
      // decimal?.
      Assert.Equal("", converter.to(typeof(string), SqlInt32.Null));
      Assert.Null(converter.to(typeof(decimal?), SqlDecimal.Null));
    }

    [Fact]
    public void dates_times_and_durations_follow_the_context_culture()
    {
      var day = new DateTime(2024, 3, 5);
      // The en-US short date pattern puts the month first.
      Assert.Equal("3/5/2024", datetime_utils.get_localized_string(day));
      Assert.Equal(day, datetime_utils.get_localized_date("3/5/2024"));
      Assert.Null(datetime_utils.get_localized_date_or_null("zz"));
      Assert.Throws<ArgumentException>(() => datetime_utils.get_localized_date_or_exception("zz"));
      Assert.Equal("Tuesday", datetime_utils.get_localized_day_string(day));
      // Text after the time shifts the reference day: "next day" turns 5 March into 6 March at
      // 14:30.
      Assert.Equal(new DateTime(2024, 3, 6, 14, 30, 0), time_utils.get_localized_time("2:30 PM next day", new nullable_datetime(day)));
      // Formatting works the other way and names the day offset: 3 March is two days before 5
      // March.
      Assert.Equal("9:05 AM 2 days ago", time_utils.get_localized_string(new DateTime(2024, 3, 3, 9, 5, 0), new nullable_datetime(day)));
      var designator_first = (CultureInfo)CultureInfo.GetCultureInfo("en-US").Clone();
      // A culture whose short time pattern puts the designator first, to check that parsing
      // follows the pattern: "PM 3:15" is 15:15.
      designator_first.DateTimeFormat.ShortTimePattern = "tt h:mm";
      Assert.Equal(new DateTime(2024, 3, 5, 15, 15, 0), time_utils.get_localized_time(designator_first, "PM 3:15", new nullable_datetime(day)));
      // Durations use d and h suffixes, formatting joins the parts without a space, and an unknown
      // suffix such as x raises FormatException.
      Assert.Equal(new TimeSpan(2, 3, 0, 0), timespan_utils.get_timespan("2d 3h"));
      Assert.Equal("2d3h", timespan_utils.get_localized_string(new TimeSpan(2, 3, 0, 0)));
      Assert.Throws<FormatException>(() => timespan_utils.get_timespan("2x"));
      // Makes context_culture follow the thread culture, which the constructor set to en-US.
      localization_common.set_context_culture_getter(() => Thread.CurrentThread.CurrentCulture);
      Assert.Equal("en-US", localization_common.context_culture.Name);
    }

    [Fact]
    public void break_text_soft_and_hard_breaks()
    {
      // A run of more than 8 characters without a space gets <WBR/> every 8 characters, so 20 a's
      // become 8+8+4; markup characters are HTML-encoded.
      Assert.Equal("aaaaaaaa<WBR/>aaaaaaaa<WBR/>aaaa bb &lt;c&gt;", break_text.softbreak_for_html("aaaaaaaaaaaaaaaaaaaa bb <c>", 8));
      Assert.Equal("aaaa<BR>bb", break_text.hardnsoftbreak_for_html("aaaa\r\nbb", 8));
      // Text for a pre block wraps at 8 characters on spaces; the expected output keeps the space
      // before the first break and moves the one after "four" to the start of the last line.
      Assert.Equal("one two " + Environment.NewLine + "three four" + Environment.NewLine + " five", break_text.hardbreak_for_pre("one two three four five", 8));
    }

    [Fact]
    public void application_rooted_paths()
    {
      // Backslashes count as slashes and directory_name drops the last segment: ~\a\b.aspx gives
      // ~/a and ~/default.aspx gives ~/.
      Assert.Equal("~/a", new application_rooted_path("~\\a\\b.aspx").directory_name().value);
      Assert.Equal("~/", new application_rooted_path("~/default.aspx").directory_name().value);
      // The / operator joins without doubling the slash.
      Assert.Equal("~/a/b", (new application_rooted_path("~/a") / "/b").value);
      Assert.Equal("/a", new application_rooted_path("~/a").without_tilde());
      // slice_from finds the segment regardless of case and keeps the path's own casing.
      Assert.Equal("Admin/x", new application_rooted_path("~/Admin/x").slice_from("admin"));
      // A path must start with ~; a plain relative path throws.
      Assert.Throws<Exception>(() => new application_rooted_path("a/b"));
    }

    [Fact]
    public void nullable_types_and_values_helper_parse_convert_and_format()
    {
      Assert.Equal(5, nullable_int.Parse("5").as_int());
      // An empty string parses to the null value instead of failing.
      Assert.True(nullable_int.Parse("").IsNull);
      Assert.Equal(new DateTime(2024, 3, 5), nullable_datetime.Parse("2024-03-05").as_datetime());
      // Text that is not a whole number yields 0, here and for each item in string2int_array.
      Assert.Equal(0, values_helper.string2int("12x"));
      Assert.Equal("1,2", values_helper.int_array2string(new[] { 1, 2 }, ","));
      Assert.Equal(new[] { 1, 0 }, values_helper.string2int_array(new[] { "1", "x" }));
      Assert.Equal(new[] { "1", "a", "" }, values_helper.enumerable2strings(new object[] { 1, "a", null }));
      // The comma in "1,5" is expected to be read as a decimal separator even under en-US.
      Assert.Equal(1.5m, values_helper.localized_string2decimal("1,5"));
      Assert.Null(values_helper.localized_string2decimal_or_null("x"));
      Assert.Equal(new SqlInt32(5), values_helper.str2sqlint("5"));
      Assert.Equal(SqlBoolean.True, values_helper.str2sqlbool("true"));
      Assert.Equal(5, values_helper.variant_decode(values_helper.variant_encode(5)));
      // Rounds to the given scale: 2.345 to 2 places is 2.35, away from zero in the same way as
      // math.Round gives -2.35 for -2.345.
      Assert.Equal(2.35m, values_helper.fulfill_decimal(2.345m, 5, 2, "v"));
      Assert.Equal(1.2345m, values_helper.fulfill_decimal(1.2345m, 19, 4, "x"));
      Assert.Equal(0.01m, math.Pow10Int(-2));
      // 36 hours is 1 day and 12 hours; parts are joined by non-breaking spaces, minutes are
      // padded to two digits and hours are not (0h for 24).
      Assert.Equal("1d&nbsp;12h&nbsp;00m", values_helper.to_date_time_formatted_string(36, datetime_string_formats.hours2hm, "", null));
      Assert.Equal("1d&nbsp;0h&nbsp;00m", values_helper.to_date_time_formatted_string(24, datetime_string_formats.hours2hm, "", null));
      Assert.Equal(-2.35m, math.Round(-2.345m, 2));
      // With precision 5 and scale 2 the allowed range is -999.99 to 999.99, so 12345.678 is
      // rejected and the message names 'v'.
      Assert.Equal("The value of 'v' must be between -999.99 and 999.99.",
        Assert.Throws<invalid_value_exeption>(() => values_helper.fulfill_decimal(12345.678m, 5, 2, "v")).Message);
      // The date comes from the first value and the time of day from the second.
      Assert.Equal(new DateTime(2024, 3, 5, 9, 30, 0), values_helper.date_plus_time((DateTime?)new DateTime(2024, 3, 5), (DateTime?)new DateTime(1900, 1, 1, 9, 30, 0)));
      // The enum name matches regardless of case.
      Assert.Equal(DayOfWeek.Monday, values_helper.parse_enum("monday", DayOfWeek.Sunday));
      // format(3) prints three decimals with a dot and no group separator.
      Assert.Equal("1234.500", 1234.5m.format(3));
    }
  }
}
