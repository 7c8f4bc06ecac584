/*
 * Turns object graphs into a bracketed text dump and reads arrays and tuples of that notation
 * back. to_string dispatches on the value's shape: tuples print as "(...)", dictionaries,
 * key_value_collections and objects read through untyped_object as "{key: ...}", other collections
 * as "[...]", and simple values as text, with every container joined in array_str. Parsing runs
 * one dp_lexer over the text with a one-lexem lookahead in lexem_ and descends recursively into
 * nested arrays and tuples.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using torrirex.utils.model;

namespace torrirex.utils.dp
{
    public class dp_parser
    {
        #region -- static --
        /// <summary>
        /// Spaces per nesting level when formatting, so level 2 indents by 8.
        /// </summary>
        private const int indent_size = 4;

        #region --- dump format ---
        

        /// <summary>
        /// Compact single-line dump: no line breaks or indentation, strings unquoted, and objects
        /// of other shapes printed through their own ToString.
        /// </summary>
        public static string to_string(object o)
        {
            return to_string(o, false, false, 0);
        }

        public static string to_string(object o, bool wrap_untyped, bool format, int level)
        {
            return to_string(o, wrap_untyped, format, level, new ArrayList(), null);
        }

        public static string to_string(object o, bool wrap_untyped, bool format, int level, string[] skip_names)
        {
            return to_string(o, wrap_untyped, format, level, new ArrayList(), null, skip_names, null);
        }

        public static string to_string(object o, bool wrap_untyped, bool format, int level,
                                       custom_formater formatter)
        {
            return to_string(o, wrap_untyped, format, level, new ArrayList(), formatter);
        }

        public static string to_string(object o, bool wrap_untyped, bool format, int level,
                                       ArrayList used_pointers, custom_formater formatter)
        {
            return to_string(o, wrap_untyped, format, level, used_pointers, formatter, null, null);
        }

        public static string to_string(object o, bool wrap_untyped, bool format, int level,
                                       ArrayList used_pointers, custom_formater formatter, string[] skip_names)
        {
            return to_string(o, wrap_untyped, format, level, used_pointers, formatter, skip_names, null);
        }

        /// <summary>
        /// wrap_untyped picks a member-by-member dump over ToString for other objects; format adds
        /// line breaks, indentation and string quotes; level sets indentation; used_pointers
        /// collects objects already dumped; formatter, when it accepts a value, overrides every
        /// other rule; skip_names and filter drop keys or members by name.
        /// </summary>
        public static string to_string(object o, bool wrap_untyped, bool format, int level, 
                                       ArrayList used_pointers, custom_formater formatter, string[] skip_names, filter_delegate filter)
        {
            // Null prints as "" in compact mode and as "null" when formatted.
            if (o == null)
            {
                if (!format)
                {
                    return "";
                }
                return "null";
            }
            // Tested before any shape check, so a custom formatter can take over tuples,
            // collections and simple values alike.
            if (formatter != null && formatter.can_format(o))
            {
                return formatter.format(o);
            }
            if (o is tuple)
            {
                tuple t = o as tuple;
                string[] strings = new string[t.length];
                for (int i = 0; i < strings.Length; ++i)
                {
                    // Elements are dumped without skip_names and filter, so no names are skipped
                    // or filtered anywhere inside a tuple.
                    strings[i] = to_string(t[i], wrap_untyped, format, level + 1, used_pointers, formatter);
                }
                return array_str(strings, "(", ")", format, level);
            }
            else if (o is IDictionary)
            {
                // IDictionary is tested before ICollection because every IDictionary is also an
                // ICollection and would otherwise print as a list of entries.
                IDictionary dictionary = o as IDictionary;
                string[] strings = new string[dictionary.Count];
                int k = 0;
                foreach (object key in dictionary.Keys) {
                    // A key is dropped when it is in skip_names or filter returns true for its
                    // text; kept entries fill strings from index 0, and k counts them for the
                    // resize below.
                    if (skip_names == null || Array.IndexOf(skip_names, key) <= -1)
                    {
                        if (filter == null || !filter(key.ToString()))
                        {
                            // Values get quotes here beyond any format_value adds, so {"a": 1}
                            // prints compactly as {a: "1"}, and a string "x" with format on as a:
                            // ""x"". The recursion passes skip_names on but not filter.
                            strings[k] = string.Format("{0}: \"{1}\"", key, to_string(dictionary[key], wrap_untyped, format, 
                                level + 1, used_pointers, formatter, skip_names));
                            k++;
                        }
                    }
                }
                Array.Resize(ref strings, k);
                return array_str(strings, "{", "}", format, level);
            } else if (o is key_value_collection)
            {
                key_value_collection c = o as key_value_collection;
                ArrayList array = new ArrayList();
                foreach (key_value_pair p in c) {
                    // Entries honour skip_names but not filter, and their values are dumped with
                    // neither.
                    if (skip_names == null || Array.IndexOf(skip_names, p.Key) <= -1)
                    {
                        array.Add(string.Format("{0}: \"{1}\"", p.Key,
                                                to_string(p.Value, wrap_untyped, format, level + 1, used_pointers,
                                                          formatter)));
                    }
                }
                return array_str((string[]) array.ToArray(typeof (string)), "{", "}", format, level);
            }
            else if (o is ICollection)
            {
                // The array is sized by Count, so the enumeration is expected to yield exactly
                // Count items; both skip_names and filter pass down from here.
                ICollection collection = o as ICollection;
                string[] strings = new string[collection.Count];
                int i = 0;
                foreach (object l in collection) {
                    strings[i++] = to_string(l, wrap_untyped, format, level + 1, used_pointers, formatter, 
                        skip_names, filter);
                }
                return array_str(strings, "[", "]", format, level);
            }
            else if (is_simple(o))
            {
                return format_value(o, format);
            }
            else
            {
                // Only reference-type objects are recorded, matched by Equals through
                // ArrayList.Contains. The list is shared by the whole call and never cleared, so
                // an object reached twice prints as "<skiped>" the second time even without a
                // cycle.
                if (!o.GetType().IsValueType)
                {
                   if (used_pointers.Contains(o))
                   {
                       return "<skiped>";
                   }
                   used_pointers.Add(o);
                }
                if (o == null)
                {
                    return "<null>";
                }
                else if (!wrap_untyped)
                {
                    // Without wrap_untyped the object's own ToString is the whole output, and its
                    // members are not visited.
                    return o.ToString();
                }
                return wrap(o, format, level , used_pointers, formatter, skip_names, filter);
            }
        }

        private static string indent(bool format, int level)
        {
            if (!format)
            {
                return "";
            }
            return new string(' ', level * indent_size);
        }

        private static string lb(bool format)
        {
            if (!format)
            {
                return "";
            }
            return "\r\n";
        }

        /// <summary>
        /// Strings gain quotes only when formatting; any other value, simple or not, falls back to
        /// ToString.
        /// </summary>
        private static string format_value(object o, bool format)
        {
            if (o == null)
            {
                return "<null>";
            }
            if (o is string)
            {
                if (format)
                {
                    return string.Format("\"{0}\"", o);
                }
            }
            else if (is_simple(o))
            {
                o.ToString();
            }
            return o.ToString();
        }

        /// <summary>
        /// Dumps an object member by member through untyped_object with public access, in sorted
        /// key order.
        /// </summary>
        private static string wrap(object o, bool format, int level, 
            ArrayList used_pointers, custom_formater formatter, string[] skip_names, filter_delegate filter)
        {
            ArrayList array = new ArrayList();
            // A DictionaryEntry prints as "key: value" without braces, and its value goes only
            // through format_value, so a nested object there prints via ToString.
            if (o is System.Collections.DictionaryEntry) {
                return string.Format("{0}: {1}", ((System.Collections.DictionaryEntry)o).Key, 
                    format_value(((System.Collections.DictionaryEntry)o).Value, format));
            }
            untyped_object uo = new untyped_object(o, true, untyped_object.k_public_access);
            List<string> keys = new List<string>(uo.Keys);
            keys.Sort();
            foreach (string key in keys)
            {
                if (skip_names == null || Array.IndexOf(skip_names, key) <= -1)
                {
                    if (filter == null || !filter(key.ToString()))
                    {
                        // Members that untyped_object returns wrapped are dumped recursively with
                        // wrap_untyped forced on, after break_before decides whether the nested
                        // block starts on its own line; other members print as plain values.
                        if (uo[key] is untyped_object)
                        {
                            array.Add(string.Format("{0}: {1}{2}",
                                                    key,
                                                    break_before(((untyped_object) uo[key]).inner_obj, format,
                                                                 used_pointers, formatter),
                                                    to_string(((untyped_object) uo[key]).inner_obj, true, format,
                                                              level + 1, used_pointers, formatter, skip_names, filter)));
                        }
                        else
                        {
                            array.Add(string.Format("{0}: {1}", key, format_value(uo[key], format)));
                        }
                    }
                }
            }
            string[] strings = (string[]) array.ToArray(typeof (string));
            return array_str(strings, "{", "}", format, level);
        }

        /// <summary>
        /// Gives a line break only when the nested value will print as a block: it is not null, not
        /// simple, not taken by formatter, and not already in used_pointers, which would print
        /// "&lt;skiped&gt;".
        /// </summary>
        private static string break_before(object o, bool format, ArrayList used_pointers, custom_formater formatter)
        {
            if (o == null || is_simple(o) ||
                (formatter != null && formatter.can_format(o)) || 
                (!o.GetType().IsValueType && used_pointers.Contains(o)))
            {
                return "";
            }
            return lb(format);
        }

        /// <summary>
        /// INullable covers the SqlTypes values. Decimal is not primitive, so it is named here.
        /// </summary>
        private static bool is_simple(object o)
        {
            // Callers test for null first, since o.GetType() would throw on null.
            return o.GetType().IsPrimitive
                || o is decimal
                || o is string
                || o is DateTime
                || o is TimeSpan
                || o is Enum
                || o is INullable;
        }

        /// <summary>
        /// Joins rendered items between starter and ender. Compact: "[a,b]". Formatted at level 1:
        /// four spaces and "[", a line break, "    a,", a line break, "    b", then "]" straight
        /// after the last item. An empty array gives indent plus "[]".
        /// </summary>
        private static string array_str(string[] array, string starter, string ender, bool format, int level)
        {
            if (array.Length == 0)
            {
                return indent(format, level) + starter + ender;
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}{1}{2}", indent(format, level), starter, lb(format));
            for (int i = 0; i < array.Length; ++i)
            {
                string item = array[i];
                sb.AppendFormat("{0}{1}{2}{3}", indent(format, level), item, i != array.Length - 1 ? "," : "", lb(format && !(i == (array.Length - 1))));
            }
            sb.AppendFormat("{0}", ender);
            return sb.ToString();
        }
        #endregion

        #region --- parse ---

        /// <summary>
        /// Returns object[] for "[...]", a tuple for "(...)" and null for empty or all-space text;
        /// bare text as the first lexem throws NotSupportedException.
        /// </summary>
        public static object parse(string text)
        {
            return new dp_parser().parse_(text);
        }

        #endregion











        #endregion

        private object parse_(string text)
        {
            lexer_ = new dp_lexer(text);
            // Primes the lookahead; the returned lexem is the lexer's state before anything was
            // read and is discarded.
            get_lexem();
            while (true)
            {
                dp_lexem l = lexem();
                switch (l.type)
                {
                    case lexem_type.open_array:
                        return parse_array();
                    case lexem_type.open_tuple:
                        return parse_tuple(true);
                    case lexem_type.open_dictionary:
                        return parse_dictionary();
                    case lexem_type.eof:
                        return null;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Parses one element at the lookahead. A comma stands for an empty slot: null is returned
        /// and the comma is left for the caller. Text is consumed and its string returned.
        /// </summary>
        private object parse_object()
        {
            switch (lexem().type)
            {
                case lexem_type.open_array:
                    return parse_array();
                case lexem_type.open_tuple:
                    return parse_tuple(true);
                case lexem_type.open_dictionary:
                    return parse_dictionary();
                case lexem_type.comma:
                    return null;
                default:
                    return get_lexem().value;
            }
        }

        private object parse_array()
        {
            get_lexem();
            ArrayList array = new ArrayList();
            bool comma = false;
            // "[a,b]" gives {"a","b"}; "[,a]" gives {null,"a"} since parse_object returns null at
            // the leading comma; "[a,]" gives {"a",null} through the break below; "[]" gives an
            // empty array. After the first element each one must follow a comma, else "Comma
            // expected" is thrown.
            while (lexem().type != lexem_type.close_array)
            {
                if (comma)
                {
                    if (lexem().type != lexem_type.comma)
                    {
                        throw new Exception("Comma expected");
                    }
                    get_lexem();
                }
                else
                {
                    comma = true;
                }
                if (lexem().type != lexem_type.close_array)
                {
                    array.Add(parse_object());
                }
                else
                {
                    array.Add(null);
                    break;
                }
            }
            // Consumes "]" so the caller's lookahead is past the array.
            get_lexem();
            return array.ToArray();
        }

        private object parse_tuple(bool closed)
        {
            if (closed)
                get_lexem();
            ArrayList array = new ArrayList();
            if (closed)
            {
                // States: 0 just after "(", 1 after an element, 3 after a comma, 2 done. A comma
                // in state 0 or 3 adds null for a missing element, as does ")" in state 3, so
                // "(a,,b)" gives (a, null, b), "(a,)" gives (a, null) and "()" an empty tuple.
                int state = 0;
                while (state != 2) switch (state)
                {
                    case 0:
                        switch (lexem().type)
                        {
                            case lexem_type.close_tuple:
                                get_lexem();
                                state = 2;
                                break;
                            case lexem_type.comma:
                                array.Add(null);
                                get_lexem();
                                state = 3;
                                break;
                            default:
                                array.Add(parse_object());
                                state = 1;
                                break;
                        }
                        break;
                    case 1:
                        switch (lexem().type)
                        {
                            case lexem_type.close_tuple:
                                get_lexem();
                                state = 2;
                                break;
                            case lexem_type.comma:
                                get_lexem();
                                state = 3;
                                break;
                            default:
                                // A second element may follow without a comma, so "(a(b))" gives
                                // (a, (b)).
                                array.Add(parse_object());
                                state = 1;
                                break;
                        }
                        break;
                    case 3:
                        switch (lexem().type)
                        {
                            case lexem_type.close_tuple:
                                array.Add(null);
                                get_lexem();
                                state = 2;
                                break;
                            case lexem_type.comma:
                                array.Add(null);
                                get_lexem();
                                state = 3;
                                break;
                            default:
                                array.Add(parse_object());
                                state = 1;
                                break;
                        }
                        break;
                }
            }
            return new tuple((object[])array.ToArray());
        }

        /// <summary>
        /// Consumes the lookahead: returns the lexem that was current, advances the lexer and keeps
        /// the new current lexem for lexem() to read.
        /// </summary>
        private dp_lexem get_lexem()
        {
            dp_lexem l = lexer_.current();
            lexer_.next();
            lexem_ = lexer_.current();
            return l;
        }

        private dp_lexem lexem()
        {
            return lexem_;
        }

        private object parse_dictionary()
        {
            return null;
        }

        private dp_lexer lexer_;
        private dp_lexem lexem_;
    }
}
