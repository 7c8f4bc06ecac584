using System.Globalization;

namespace torrirex.utils
{
    public class localization_common
    {
        static readonly object cc_fun_sync_ = new object();
        public delegate CultureInfo context_culture_fun();
        static context_culture_fun cc_fun_;
        public static void set_context_culture_getter(context_culture_fun fun)
        {
            if (cc_fun_ != null)
                return;
            lock (cc_fun_sync_)
            {
                if (cc_fun_ == null)
                {
                    cc_fun_ = fun;
                }
            }

        }
        public static CultureInfo context_culture
        {
            get
            {
                CultureInfo result = cc_fun_ != null
                                 ? cc_fun_()
                                 : application_context.current.context_culture;
                return result;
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
