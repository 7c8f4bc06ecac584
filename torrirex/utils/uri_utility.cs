using System;

namespace torrirex.utils
{
    public static class uri_utility
    {
        /// <summary>
        /// Joins two parts with exactly one slash between them: "a/" and "/b" give "a/b".
        /// </summary>
        public static string cat(string a, string b)
        {
            return a.TrimEnd('/') + "/" + b.TrimStart('/');
        }

        /// <summary>
        /// Resolves b against a taken as a folder: "http://h/x" and "y" give "http://h/x/y".
        /// </summary>
        public static string combine(string a, string b)
        {
            return combine(new Uri(a), b).ToString();
        }

        public static Uri combine(Uri a, string b)
        {
            return new Uri(new Uri(ensure_end_slash(a.ToString())), b.TrimStart('/'));
        }

        public static string ensure_end_slash(string s)
        {
            return s.EndsWith("/") ? s : s + "/";
        }
    }
}
