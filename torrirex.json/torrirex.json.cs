/*
 * Reads typed values out of a string-keyed dictionary tree, re-indents JSON text, and drives a
 * framework JavaScript serializer through reflection. In jsobj every lookup funnels into try_get,
 * which converts a found value either with a caller's converter or with standard rules: nested
 * dictionaries become jsobj, lists become arrays converted element by element, other values pass
 * through or go through Convert.ChangeType. Conversion failures are rethrown as the error type
 * with a dotted key path. formatter walks its text once with a single cursor, copying every
 * character and adding line breaks and one space per nesting level. serializer loads its type once
 * and calls Serialize or Deserialize by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace torrirex.json
{
public class jsobj
{
  /// <summary>
  /// Holds the reference it is given, so later changes to that dictionary show up in lookups.
  /// </summary>
  private readonly IDictionary<string, object> _values;
  /// <summary>
  /// Dotted path of this object from the root; null or empty at the root.
  /// </summary>
  private readonly string _breadcrumb;
  public jsobj(IDictionary<string, object> values, string breadcrumb)
  {
    _values = values;
    _breadcrumb = breadcrumb;
  }
  public T get<T>(string key)
  {
    return get<T>(key, (converter<T>)null);
  }
  public T get<T>(string key, converter<T> converter)
  {
    T value;
    if (try_get(key, out value, converter))
      return value;
    // Only an absent key lands here; a present key whose value fails conversion throws from
    // convert instead.
    throw new error("Required entry {0} is missing.", key_breadcrumb(key));
  }
  public T get<T>(string key, T default_value)
  {
    return get(key, default_value, null);
  }
  public T get<T>(string key, T default_value, converter<T> converter)
  {
    T value;
    if (try_get(key, out value, converter))
      return value;
    return default_value;
  }
  public bool try_get<T>(string key, out T value)
  {
    return try_get(key, out value, null);
  }
  /// <summary>
  /// Returns false only for an absent key; a failed conversion throws rather than returning false.
  /// </summary>
  public bool try_get<T>(string key, out T value, converter<T> converter)
  {
    object tmp;
    if (_values.TryGetValue(key, out tmp))
    {
      value = convert(key, tmp, converter);
      return true;
    }

    value = default(T);
    return false;
  }

  /// <summary>
  /// Wraps the typed converter as an object converter so both paths share the untyped convert, then
  /// casts the result to T.
  /// </summary>
  private T convert<T>(string key, object value, converter<T> converter)
  {
    converter<object> intern_converter = null;
    if (converter != null)
      intern_converter = delegate (object v)
    {
      return converter(v);
    };
    return (T)convert(key, value, typeof(T), intern_converter);
  }
  private object convert(string key, object value, Type type)
  {
    return convert(key, value, type, null);
  }
  private object convert(string key, object value, Type type, converter<object> converter)
  {
    try
    {
      return converter != null ? converter(value) : convert_std(key, value, type);
    }
    catch (Exception e)
    {
      // Any failure, including a bad cast in convert_std, is reported with the full path. For
      // example, breadcrumb "cfg" and key "port" give "cfg.port".
      throw new error("{0}: unrecognized {1}: \"{2}\". {3}", key_breadcrumb(key), type.Name, value, e);
    }
  }
  private object convert_std(string key, object value, Type type)
  {
    if (type == typeof(jsobj))
    {
      // The value must already be a dictionary. A child jsobj gets this key's path as its
      // breadcrumb.
      IDictionary<string, object> dict = (IDictionary<string, object>)value;
      return new jsobj(dict, key_breadcrumb(key));
    }

    if (type.IsArray)
    {
      IList list = (IList)value;

      Type element_type = type.GetElementType();
      Array result = Array.CreateInstance(element_type, list.Count);
      for (int ii = 0; ii < list.Count; ++ii)
      {
        // Elements get keys such as "items[2]", so a nested failure names "cfg.items[2]". Elements
        // recurse through convert without the caller's converter, which makes arrays of arrays and
        // of jsobj work.
        result.SetValue(convert(string.Format("{0}[{1}]", key, ii),
           list[ii], element_type), ii);
      }
      return result;
    }


    return convert_value(value, type);
  }
  private static object convert_value(object value, Type type)
  {
    // For example, an int 5 requested as object passes through unchanged, while the same int
    // requested as long becomes 5L through ChangeType.
    if (type.IsAssignableFrom(value.GetType()))
      return value;
    return Convert.ChangeType(value, type);
  }

  private string key_breadcrumb(string key)
  {
    if (!string.IsNullOrEmpty(_breadcrumb))
      return string.Format("{0}.{1}", _breadcrumb, key);
    return key;
  }

  public delegate To converter<To>(object from);
}

public class formatter
{
  /// <summary>
  /// Everything in str before pos has already been copied into r, either unchanged or with added
  /// breaks and indentation.
  /// </summary>
  private readonly StringBuilder r = new StringBuilder();
  private readonly string str;
  private int pos = 0;
  /// <summary>
  /// A line break is owed before the next copied text. It is set after a closing bracket or a comma
  /// and paid lazily in append(int).
  /// </summary>
  private bool pending_new_line = false;
  private int level = 0;
  public formatter(string str)
  {
    this.str = str;
  }

  public override string ToString()
  {
    format();
    append(str.Length);
    return r.ToString();
  }

  private void format()
  {
    // Text before the next structural character is copied unchanged by seek. A comma or closer
    // found here is left unconsumed for the caller.
    switch (seek('{', '[', '"', ',', ']', '}') ?? '\0')
    {
      case '{':
        format_obj();
        break;
      case '[':
        format_list();
        break;
      case '"':
        format_str();
        break;
      default:
        break;
    }
  }
  private void format_obj()
  {
    // A brace that is not at the very start of the text begins a new line.
    if (pos > 0)
      append_new_line();
    append('{');
    level++;
    bool closed = false;
    while (!closed)
    {
      switch (seek('"', ',', '}') ?? '\0')
      {
        case '}':
          closed = true;
          break;
        case '"':
          format_str();
          // A key with no following colon anywhere goes back to the loop, which then sees end of
          // text.
          if (null == seek(':'))
            continue;
          append(':');
          format();
          break;
        case ',':
          append_comma();
          break;
        default:
          // Text ended before the closing brace; ToString copies whatever remains.
          return;
      }
    }
    // Keeps the indentation from going negative.
    if (level > 0)
      level--;
    append_new_line();
    append('}');
    pending_new_line = true;
  }
  private void format_list()
  {
    if (pos > 0)
      append_new_line();
    append('[');
    level++;
    bool closed = false;
    while (!closed)
    {
      // Each element is formatted first, then its separator decides whether the list continues.
      format();
      switch (seek(',', ']') ?? '\0')
      {
        case ',':
          append_comma();
          break;
        case ']':
          closed = true;
          break;
        default:
          return;
      }
    }
    if (level > 0)
      level--;
    append_new_line();
    append(']');
    pending_new_line = true;
  }
  private void format_str()
  {
    append('"');
    // An escaped character, such as \", is copied as it is with its backslash.
    char? c;
    while ('\\' == (c = seek('"', '\\')))
      append(pos + 2);
    // When there is no closing quote, seek has already copied the rest of the text.
    if (null != c)
      append('\"');
  }
  private char? seek(params char[] one_of)
  {
    if (pos >= str.Length)
      return null;

    // Copies up to the match, or to the end when there is none, but leaves pos on the matched
    // character for append(char) to consume.
    int n = str.IndexOfAny(one_of, pos);
    append(n);
    if (-1 == n)
      return null;
    return str[n];
  }
  private void append(char c)
  {
    // Callers must pass the character at pos; anything else throws.
    if (str[pos] != c)
      throw new InvalidOperationException();
    append(pos + 1);
  }
  private void append_comma()
  {
    // Clearing the flag keeps the comma on the same line as the value before it.
    pending_new_line = false;
    append(',');
    pending_new_line = true;
  }
  private void append_new_line()
  {
    r.AppendLine();
    pending_new_line = false;
    append_indent();
  }
  private void append_indent()
  {
    // One space per nesting level.
    if (level > 0)
      r.Append(' ', level);
  }
  private void append(int end)
  {
    // Treats -1 from IndexOfAny as "copy to the end".
    if (end < 0 || end > str.Length)
      end = str.Length;
    if (pos >= end)
      return;
    if (pending_new_line)
      append_new_line();
    r.Append(str, pos, end - pos);
    pos = end;
  }
}

public class serializer
{
  /// <summary>
  /// load_type tries these two names in this order.
  /// </summary>
  private const string net35_assembly_name = "System.Web.Extensions, Version=3.5.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35";
  private const string aspnet_ajax_extensions_assembly_name = "System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35";

  public serializer() : this(false) { }
  public serializer(bool datetime_patch)
  {
    _impl = Activator.CreateInstance(_type);
    _datetime_patcher = datetime_patch ? new datetime_patcher() : null;
  }
  public string serialize(object obj)
  {
    System.Reflection.MethodInfo convert = _type.GetMethod("Serialize", new Type[] { typeof(object) });
    return (string)convert.Invoke(_impl, new object[] { obj });
  }

  public T deserialize<T>(string input)
  {
    string input_converted = null != _datetime_patcher
      ? _datetime_patcher.patch(input)
      : input;
    System.Reflection.MethodInfo deserialize = _type.GetMethod("Deserialize", new Type[] { typeof(string) });
    // Deserialize is generic, so it is closed over T before the call.
    System.Reflection.MethodInfo deserialize_gen = deserialize.MakeGenericMethod(new Type[] { typeof(T) });
    return (T)deserialize_gen.Invoke(_impl, new object[] { input_converted });
  }

  public object deserialize_object(string input)
  {
    string input_converted = null != _datetime_patcher
      ? _datetime_patcher.patch(input)
      : input;
    System.Reflection.MethodInfo deserialize = _type.GetMethod("DeserializeObject");
    return deserialize.Invoke(_impl, new object[] { input_converted });
  }

  public class datetime_patcher
  {
    public string patch(string v)
    {
      // Group 3 is everything between "/Date" and the next slash, so "/Date(123)/" becomes
      // "\/Date(123)\/", the escaped form the serializer reads as a date. A date already in
      // that form is left as it is.
      return patch_rx.Replace(v, @"\/Date$3\/");
    }

    private static readonly Regex patch_rx = new Regex(@"(?<!\\)(/Date()(.*?)()/)", RegexOptions.Multiline);
  }
  private readonly object _impl;
  private readonly datetime_patcher _datetime_patcher;

  private static Type load_type()
  {
    Assembly assembly;
    try
    {
      assembly = Assembly.Load(net35_assembly_name);
    }
    catch (Exception e)
    {
      try
      {
        assembly = Assembly.Load(aspnet_ajax_extensions_assembly_name);
      }
      catch (Exception)
      {
        // Rethrows the first failure, so the error reported comes from the first assembly name.
        throw e;
      }
    }

    return assembly.GetType("System.Web.Script.Serialization.JavaScriptSerializer");
  }


  /// <summary>
  /// Runs once, when the class is first used. A load failure then shows up as a
  /// TypeInitializationException.
  /// </summary>
  private static readonly Type _type = load_type();
}
}
