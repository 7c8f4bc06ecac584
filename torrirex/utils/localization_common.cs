/*
 * Supplies the culture used by the date, time and number helpers. A registered getter delegate is
 * used when present, otherwise application_context.current.context_culture. The class also escapes
 * regex metacharacters in culture separators.
 */
using System.Globalization;

namespace torrirex.utils
{
    public class localization_common
    {
        static readonly object context_culture_getter_sync_ = new object();
        public delegate CultureInfo context_culture_fun();
        static context_culture_fun context_culture_getter_;
        public static void set_context_culture_getter(context_culture_fun fun)
        {
            // Only the first non-null registration takes effect. The unlocked check skips the lock
            // once a getter is set, and the locked re-check keeps two racing callers from both
            // assigning.
            if (context_culture_getter_ != null)
                return;
            lock (context_culture_getter_sync_)
            {
                if (context_culture_getter_ == null)
                {
                    context_culture_getter_ = fun;
                }
            }

        }
        public static CultureInfo context_culture
        {
            get
            {
                return context_culture_getter_ != null
                                 ? context_culture_getter_()
                                 : application_context.current.context_culture;
            }
        }

		public static string re_SafeString(string aString)
		{
			// Returns a copy of aString with the characters \ . [ ] ( ) ? *
			// escaped. Do not use with strings that already contain RE syntax.
			string str = "";
			for (int i = 0; i < aString.Length; ++i)
			{
				char chr = aString[i];
				switch (chr)
				{
					case '\\':
					case '.':
					case '[':
					case ']':
					case '(':
					case ')':
					case '?':
					case '*':
						// Example: "." becomes "\." while "/" passes through unchanged.
						str += "\\";
						break;
					default:
						break;
				}
				str += chr;
			}
			return str;
        }
		

    }
}
