/*
 * Tests general helpers from torrirex.utils: collection wrappers and set operations, pair lookups,
 * filtered sequences, caching and unique names. It also covers version comparing, SQL text
 * templating for sorting and paging, and reflection over members, attributes and enums. The rest
 * are small helpers for checks, flag masks, text writers, XML and stream search. Each test builds
 * its inputs inline and checks exact results, so the expected strings show the formats the helpers
 * produce.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using torrirex.utils;
using torrirex.utils.interfaces;
using torrirex.utils.model;
using torrirex.utils.sequences;
using Xunit;

namespace torrirex.tests
{
  public class collections_reflection_tests
  {
    [Fact]
    public void collections_wrap_find_filter_and_name()
    {
      var a = new wrapper_collection_base(new ArrayList { 1, 2 });
      // Equality compares elements in order, so the same elements in another order are unequal.
      Assert.True(a == new wrapper_collection_base(new ArrayList { 1, 2 }));
      Assert.True(a != new wrapper_collection_base(new ArrayList { 2, 1 }));
      var set = new wrapper_set_base();
      Assert.True(set.Add(1));
      // Adding a duplicate returns false. The set operations return new sets, so set keeps its 3
      // elements. For {1,2,3} and {3,4}: the intersection is {3}, the union has 4 elements and the
      // symmetric difference is {1,2,4}, which is sorted because set order is not fixed.
      Assert.False(set.Add(1));
      set.AddAll(new[] { 2, 3 });
      var other = new wrapper_set_base();
      other.AddAll(new[] { 3, 4 });
      Assert.Equal(new object[] { 3 }, set.Intersect(other).Cast<object>());
      Assert.Equal(4, set.Union(other).Count);
      Assert.Equal(new object[] { 1, 2, 4 }, set.ExclusiveOr(other).Cast<object>().OrderBy(o => o));
      Assert.Equal(3, set.Count);
      // Keys of different types can sit in one collection. new string('k', 1) is a separate
      // instance equal to "k", so contains_first compares keys by value.
      var pairs = new pair_collection { new pair("k", 1) };
      Assert.Equal(1, pairs.find_by_first("k").second);
      pairs.Add(new pair(1, "one"));
      Assert.Equal("one", pairs.find_by_first(1).second);
      Assert.True(pairs.contains_first(new string('k', 1)));
      Assert.Equal(new object[] { 2, 4 }, new filter_seq(new[] { 1, 2, 3, 4 }, o => (int)o % 2 == 0).Cast<object>());
      // A missing key gives null from the indexer instead of throwing.
      var cache = new simple_cache();
      cache.add("k", 1);
      Assert.Equal(1, cache["k"]);
      Assert.Null(cache["none"]);
      var names = new unique_name_provider();
      // The first request for a base name gets it as is, and repeats get 1, 2 and so on appended.
      Assert.Equal(new[] { "a", "a1", "a2" }, new[] { names.get_name("a"), names.get_name("a"), names.get_name("a") });
      // Versions compare part by part as numbers: 2 < 10, so "1.2" sorts before "1.10", unlike
      // string order. The second comparer treats "1.2.5" and "1.2" as equal because the third part
      // is missing from one of them.
      Assert.Equal(-1, version_info.parse("1.2").CompareTo(version_info.parse("1.10")));
      Assert.Equal(0, new ingnore_not_specifed_parts_version_comparer().Compare("1.2.5", "1.2"));
    }

    [Fact]
    public void query_tools_replace_sorting_and_paging_tags()
    {
      // Column names are bracketed with "]" doubled, so "a]b" becomes [a]]b]. Pages count from 0,
      // so page 2 of size 10 covers RowNum 21 to 30. The doubled spaces in the expected text are
      // part of the output.
      var order = new orderby_collection { new orderby_item("a]b", order_direction.ASC), new orderby_item("c", order_direction.DESC) };
      var paging = new paging_params { page_num = 2, page_size = 10 };
      var res = query_tools.statement_with_sorting_paging("select * from t --WHERE_FULL-- --ORDER_BY_FULL--", order, paging);
      Assert.Equal("select * from t  WHERE  (RowNum  BETWEEN 21 and 30) ORDER BY [a]]b] ASC,[c] DESC", (string)res);
      // --WHERE_PARTIAL-- joins the paging to an existing condition with "and", and paging_applied
      // reports that the tag was found.
      var partial = query_tools.statement_with_paging("where x=1 --WHERE_PARTIAL--", paging);
      Assert.True(partial.paging_applied);
      Assert.Equal("where x=1 and  (RowNum  BETWEEN 21 and 30)", partial.query);
      Assert.Equal("select TOP 5 *", (string)query_tools.statement_with_top("select --TOP_FULL-- *", 5));
      // A statement with no tags does not support sorting.
      Assert.False(query_tools.does_statement_support_sorting("select 1"));
      Assert.Equal("a=ASC&c=DESC", new orderby_collection { new orderby_item("a", order_direction.ASC), new orderby_item("c", order_direction.DESC) }.ToString());
      var table = new DataTable();
      table.Columns.Add("n", typeof(int));
      for (int i = 0; i < 10; ++i)
        table.Rows.Add(i);
      // The view keeps only 7, 8 and 9, so page 0 of size 5 returns just those three rows.
      var page = query_tools.manual_paging_(new DataView(table, "n >= 7", "", DataViewRowState.CurrentRows), new view_params { paging_params = new paging_params { page_num = 0, page_size = 5 } });
      Assert.Equal(new[] { 7, 8, 9 }, page.Cast<DataRowView>().Select(r => (int)r["n"]));
    }

    class view_params : view_parameters_interface
    {
      public orderby_collection sort_orders { get; set; }
      public paging_params paging_params { get; set; }
      public int current_page { get; set; }
      public bool paging_enabled { get; set; }
      public int max_lines { get { return 0; } }
    }

    /// <summary>
    /// The members cover the cases the reflection helpers must tell apart: fields, a property, a
    /// static field, a property with a private getter and an indexer. The attributes are what find
    /// looks up.
    /// </summary>
    [Description("d"), Serializable]
    class sample
    {
      public string name = "n";
      public int number = 4;
      public int Version { get; set; }
      public sample child;
      public static int count = 2;
      public int hidden { private get; set; }
      public int this[int i] { get { return i; } }
    }

    enum colour
    {
      [Description("Bright red")] red,
      blue
    }

    [Fact]
    public void reflection_helpers_read_members_attributes_and_enums()
    {
      // Members are read by name, and dotted paths go through child. Unknown names give false from
      // has and TryGetValue.
      var o = new untyped_object(new sample { Version = 3, child = new sample() });
      Assert.Equal("n", o["name"]);
      Assert.Equal(3, o["Version"]);
      Assert.True(o.has("child.name"));
      Assert.False(o.has("nothing"));
      Assert.False(o.TryGetValue("nothing", out _));
      // Wrapping a Type exposes only static members, here just count.
      var statics = new untyped_object(typeof(sample));
      Assert.Equal(new[] { "count" }, statics.Select(p => p.Key));
      Assert.Equal(2, statics["count"]);
      Assert.False(statics.has("nothing"));
      var target = new sample();
      // A path whose first part does not exist leaves the target unchanged and does not throw.
      untyped_object.set_(target, "v", "nothing.name", null);
      Assert.Equal("n", target.name);
      // has answers true for "child.name" even though child is null, so it checks the type's
      // members and not the values.
      Assert.True(new untyped_object(new sample()).has("child.name"));
      Assert.True(new untyped_object(new sample()).Contains(new KeyValuePair<string, object>("child", null)));
      // The enumerator can be reset and replays the same key order. Nested objects come back as
      // untyped_object around the original sample.
      var wrapped = new untyped_object(new { n = 1, child = new sample() }, true);
      var keys = wrapped.Select(p => p.Key).ToList();
      wrapped.Reset();
      Assert.True(wrapped.MoveNext());
      Assert.Equal(keys[0], wrapped.Current.Key);
      Assert.Equal(keys, wrapped.Select(p => p.Key));
      Assert.IsType<sample>(((untyped_object)wrapped.ToDictionary(p => p.Key, p => p.Value)["child"]).inner_obj);
      Assert.Equal(new[] { "DescriptionAttribute" }, attributes_helper.find(typeof(sample), "DescriptionAttribute").Select(a => a.GetType().Name));
      // The label is number, the member the lambda reads, inside ‹ › marks.
      Assert.Equal("‹number: 4›", new sample().repr(x => new object[] { x.number }));
      // Of sample's members only the property Version comes out. The fields, the static field, the
      // property with a private getter and the indexer do not.
      Assert.Equal(new[] { "Version" }, object_2_dictionary_registry.Convert(new sample()).Keys);
      var dict = object_2_dictionary_registry.Convert(new { a = 1, b = "x" });
      Assert.Equal(1, dict["a"]);
      Assert.Equal("x", dict["b"]);
      // The DescriptionAttribute text is used when present, otherwise the member name. A value
      // with no member, 7, gives its number.
      Assert.Equal("Bright red", Enum<colour>.Description(colour.red));
      Assert.Equal("blue", Enum<colour>.Description(colour.blue));
      Assert.Equal("7", Enum<colour>.Description((colour)7));
      Assert.True(attributes_helper.have(typeof(collections_reflection_tests).GetMethod("reflection_helpers_read_members_attributes_and_enums"), typeof(FactAttribute)));
      // Strings are quoted with inner quotes escaped, and lists are shown as "[ 1, null ]".
      Assert.Equal("\"a\\\"b\"", repr.to_string("a\"b"));
      Assert.Equal("[ 1, null ]", repr.to_string(new ArrayList { 1, null }));
      // A missing resource gives null rather than throwing.
      Assert.Null(resource_reader.load_bytes(typeof(repr).Assembly, "no.such.resource"));
      Assert.Contains("{", resource_reader.load_string_debug("xunit.runner.json", "xunit.runner.json"));
    }

    [Fact]
    public void small_helpers_verify_masks_writers_and_streams()
    {
      // The message is formatted with its arguments. Throws matches exact types, so
      // argument_not_null must throw ArgumentException itself, naming the parameter.
      Assert.Equal("boom 1", Assert.Throws<InvalidOperationException>(() => verify.that(false, "boom {0}", 1)).Message);
      Assert.Equal("x", Assert.Throws<ArgumentException>(() => verify.argument_not_null<string>(null, "x")).ParamName);
      verify.that(true, "never");
      Assert.True(masks.is_set(FileAttributes.Hidden | FileAttributes.System, FileAttributes.System));
      // Clearing removes only the given bits: removing ReadOnly|Hidden from Hidden|System leaves
      // System, and setting them gives all three.
      Assert.Equal(FileAttributes.Hidden, masks.set(FileAttributes.Hidden | FileAttributes.System, FileAttributes.System, false));
      Assert.Equal(FileAttributes.System, masks.set(FileAttributes.Hidden | FileAttributes.System, FileAttributes.ReadOnly | FileAttributes.Hidden, false));
      Assert.Equal(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System, masks.set(FileAttributes.Hidden | FileAttributes.System, FileAttributes.ReadOnly | FileAttributes.Hidden, true));
      var text = new StringWriter();
      var prefixed = new prefixed_writer(text, "> ");
      prefixed.Write("a\nb\n");
      new indented_stream_writer(text).Write("c\n\nd\n\n");
      // prefixed_writer puts "> " before each line. indented_stream_writer indents with four
      // spaces and leaves empty lines as they are.
      Assert.Equal("> a\n> b\n    c\n\n    d\n\n", text.ToString());
      var list = new List<int> { 1 };
      list.add_not_null(2);
      list.add_all(3, 4);
      Assert.Equal(new[] { 3, 4 }, list.TakeLast(2));
      // add_not_null adds 2 and add_all adds 3 and 4, so the list is 1, 2, 3, 4 and 3 sits at
      // index 2.
      Assert.Equal(2, list.IndexOf(3));
      var xml = new StringBuilder();
      // Each WriteElement returns a disposable that closes its element, so the nested using blocks
      // close b before a.
      using (var w = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
      using (w.WriteElement("a"))
      using (w.WriteElement("b"))
        w.WriteString("x");
      Assert.Equal("<a><b>x</b></a>", xml.ToString());
      var stream = new MemoryStream(Encoding.ASCII.GetBytes("xxabcxx"));
      // A match returns its offset and leaves Position at its start. A failed search returns -1
      // and leaves Position at 2, where it was before.
      Assert.Equal(2, base_stream_extensions.FindPosition(stream, Encoding.ASCII.GetBytes("abc")));
      Assert.Equal(2, stream.Position);
      Assert.Equal(-1, base_stream_extensions.FindPosition(stream, Encoding.ASCII.GetBytes("zz")));
      Assert.Equal(2, stream.Position);
    }
  }
}
