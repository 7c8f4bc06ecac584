/*
 * Tests the JSON layer: the serializer round trip, a date-reading mode enabled by a constructor
 * flag, jsobj for typed reads, and formatter for pretty-printing. jsobj converts raw values to the
 * requested type, returns defaults for missing keys, and wraps nested objects in jsobj. Its errors
 * name the path from the root, for example "root.child.list[1]".
 */
using System;
using System.Collections.Generic;
using torrirex.json;
using Xunit;

namespace torrirex.tests
{
  public class json_tests
  {
    public class item
    {
      public string name;
      public int count;
      public string[] tags;
    }

    [Fact]
    public void serialize_and_deserialize_round_trip()
    {
      var s = new serializer();
      string text = s.serialize(new item { name = "a", count = 3, tags = new[] { "x", "y" } });
      item back = s.deserialize<item>(text);
      Assert.Equal("a", back.name);
      Assert.Equal(3, back.count);
      Assert.Equal(new[] { "x", "y" }, back.tags);
      var obj = (IDictionary<string, object>)s.deserialize_object(text);
      // deserialize_object returns dictionaries in which a whole number reads back as int.
      Assert.Equal(3, obj["count"]);
    }

    [Fact]
    public void datetime_patch_reads_unescaped_dates()
    {
      // With the flag set, "/Date(ms)/" is read without escaped slashes. 86400000 ms is exactly
      // one day after the Unix epoch.
      var d = new serializer(true).deserialize<DateTime>("\"/Date(86400000)/\"");
      Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), d.ToUniversalTime());
      var when = new DateTime(2024, 3, 5, 0, 0, 0, DateTimeKind.Utc);
      // A date written by the plain serializer is read back by the flagged one as the same UTC
      // instant.
      var back = (IDictionary<string, object>)new serializer(true).deserialize_object(new serializer().serialize(new { when }));
      Assert.Equal(when, ((DateTime)back["when"]).ToUniversalTime());
    }

    /// <summary>
    /// Wraps the parsed dictionary in a jsobj named "root", which starts every breadcrumb.
    /// </summary>
    private static jsobj parse(string text)
    {
      return new jsobj((IDictionary<string, object>)new serializer().deserialize_object(text), "root");
    }

    [Fact]
    public void jsobj_reads_typed_values_defaults_and_nested_objects()
    {
      jsobj js = parse("{\"n\":\"12\",\"list\":[1,2],\"child\":{\"s\":\"v\"},\"objs\":[{\"s\":\"a\"}]}");
      // The string "12" converts to int, a number list reads as long[], and objects read as jsobj
      // or jsobj[].
      Assert.Equal(12, js.get<int>("n"));
      Assert.Equal(new long[] { 1, 2 }, js.get<long[]>("list"));
      Assert.Equal("v", js.get<jsobj>("child").get<string>("s"));
      Assert.Equal("a", js.get<jsobj[]>("objs")[0].get<string>("s"));
      Assert.Equal("dflt", js.get("missing", "dflt"));
      // The converter gets the raw value "12" and doubles it to 24.
      Assert.Equal(24, js.get<int>("n", v => int.Parse((string)v) * 2));
      int unused;
      Assert.False(js.try_get("missing", out unused));
    }

    [Fact]
    public void jsobj_errors_name_the_breadcrumb()
    {
      jsobj js = parse("{\"child\":{\"list\":[1,\"x\"]}}");
      // A missing key is reported with its dotted path, and a bad list item with its index in
      // brackets. Here "x" at index 1 fails the int conversion.
      var missing = Assert.Throws<error>(() => js.get<int>("none"));
      Assert.Contains("root.none", missing.Message);
      var bad = Assert.Throws<error>(() => js.get<jsobj>("child").get<int[]>("list"));
      Assert.Contains("root.child.list[1]", bad.Message);
    }

    [Fact]
    public void formatter_indents_objects_and_lists()
    {
      string text = new formatter("{\"a\":[1,2],\"b\":{\"c\":\"x,y\"}}").ToString();
      string nl = Environment.NewLine;
      // Each member and list item gets its own line, indented one space per level, and closing
      // brackets also get their own line. The comma inside "x,y" does not split the string.
      Assert.Equal("{\"a\":" + nl + " [1," + nl + "  2" + nl + " ]," + nl + " \"b\":" + nl + " {\"c\":\"x,y\"" + nl + " }" + nl + "}", text);
      var s = new serializer();
      // Quotes, commas and braces inside a string value survive formatting and parse back
      // unchanged.
      var back = (IDictionary<string, object>)s.deserialize_object(new formatter(s.serialize(new { t = "15\" screen, {new}" })).ToString());
      Assert.Equal("15\" screen, {new}", back["t"]);
    }
  }
}
