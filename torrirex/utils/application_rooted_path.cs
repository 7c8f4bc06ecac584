/*
 * Holds an application-relative path in forward-slash form, checked at construction to be "" or to
 * start with "~/", with helpers to take its directory, drop the tilde, append a segment and cut
 * from a substring.
 */
using System;
using System.IO;

namespace torrirex.utils
{
    public class application_rooted_path
    {
        public string value;

        public application_rooted_path(string path)
        {
            // Backslashes become slashes before the check, so "~\a\b" passes and is stored as
            // "~/a/b".
            path = path.Replace("\\", "/");

            // Only "" or a "~/" prefix is accepted; "~" alone or "/a" throws.
            if ("" != path && !path.StartsWith("~/"))
            {
                throw new Exception(string_tools.format("Application rooted path \"{0}\" doesn't start with \"~/\"", path));
            }
            value = path;
        }

        /// <summary>
        /// Because the conversion is implicit, assigning a string that fails the "~/" check throws
        /// at that assignment.
        /// </summary>
        public static implicit operator application_rooted_path(string d)
        {
            return new application_rooted_path(d);
        }

        /// <summary>
        /// Path.GetDirectoryName may return backslashes; the constructor turns them back, so
        /// "~/a/b.aspx" gives "~/a", and a top-level "~/b.aspx" gives the root "~/".
        /// </summary>
        public application_rooted_path directory_name()
        {
            string directory = Path.GetDirectoryName(value);
            return new application_rooted_path(directory == "~" ? "~/" : directory);
        }

        public string without_tilde()
        {
            // "~/a/b" gives "/a/b"; a value without the tilde, such as "", comes back unchanged.
            if (!value.StartsWith("~"))
            {
                return value;
            }
            return value.Substring(1);
        }

        public static readonly application_rooted_path empty_path = new application_rooted_path("~/<empty path>");

        public static application_rooted_path operator /(application_rooted_path lhs, string rhs)
        {
            return new application_rooted_path(uri_utility.cat(lhs.value, rhs));
        }

        public override string ToString()
        {
            return value;
        }

        public string slice_from(string path)
        {
            // The search ignores case: on "~/Admin/Pages/x.aspx", slice_from("pages") gives
            // "Pages/x.aspx", and no match gives "".
            if (value.IndexOf(path, System.StringComparison.InvariantCultureIgnoreCase) > -1)
            {
                return value.Substring(value.IndexOf(path, System.StringComparison.InvariantCultureIgnoreCase));
            }
            return "";
        }
    }
}
