using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace torrirex.utils
{
    public static class string_tools
    {
        public static string format(string format, params object[] args)
        {
            return string.Format(format, args);
        }

        public static bool IsNullOrEmpty(string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// The text cut into runs of non-whitespace and runs of whitespace, in order, so joining
        /// them gives the text back: "a  b\n" gives "a", "  ", "b", "\n".
        /// </summary>
        public static string[] split_by_whitespace(string text)
        {
            var res = new List<string>();
            foreach (Match m in Regex.Matches(text, @"\s+|\S+"))
                res.Add(m.Value);
            return res.ToArray();
        }

        /// <summary>
        /// The string in double quotes with backslashes and quotes escaped; null gives "null".
        /// </summary>
        public static string repr(object value)
        {
            if (value == null)
                return "null";
            return "\"" + value.ToString().Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Breaks the text into lines of at most max_length characters, at whitespace where it can
        /// and inside a word that is longer than a line.
        /// </summary>
        public static string wrap_text(int max_length, string text)
        {
            var lines = new List<string>();
            var line = new StringBuilder();
            foreach (string word in Regex.Split(text ?? "", @"\s+"))
            {
                string rest = word;
                while (rest.Length > 0)
                {
                    int room = line.Length == 0 ? max_length : max_length - line.Length - 1;
                    if (rest.Length <= room || (line.Length == 0 && room > 0))
                    {
                        string part = rest.Length <= room ? rest : rest.Substring(0, room);
                        if (line.Length > 0)
                            line.Append(' ');
                        line.Append(part);
                        rest = rest.Substring(part.Length);
                    }
                    else
                    {
                        lines.Add(line.ToString());
                        line.Length = 0;
                    }
                }
            }
            if (line.Length > 0)
                lines.Add(line.ToString());
            return string.Join(Environment.NewLine, lines.ToArray());
        }
    }

    public static class string_extensions
    {
        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static bool _in_<T>(this T value, params T[] set)
        {
            return Array.IndexOf(set, value) >= 0;
        }
    }

    public static class stream_extensions
    {
        /// <summary>
        /// Everything from the stream's position to its end.
        /// </summary>
        public static byte[] read_up_to_end(this Stream s)
        {
            using (var ms = new MemoryStream())
            {
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
