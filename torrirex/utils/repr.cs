/*
 * Builds debugging text for values: null prints "null", collections print as "[ a, b ]" with each
 * element rendered recursively, and strings go through string_tools.repr. The ‹ › ⌐ constants are
 * the delimiters used by repr_extensions.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Text;

namespace torrirex.utils
{
	public static class repr
	{
		public const char begin = '‹';
		public const char end = '›';
		public const char comma = '⌐';

		#region Static Methods

		public static string to_string(int value)
		{
			return value.ToString();
		}

		public static string to_string(string value)
		{
			return string_tools.repr(value);
		}
		/// <summary>
		/// Overloads are chosen by static type, so a string that arrives here as object, including
		/// any collection element, is printed with ToString rather than string_tools.repr.
		/// </summary>
		public static string to_string(object value)
		{
			if (value == null)
				return "null";
			if (value is ICollection)
				return to_string((ICollection)value);
			return value.ToString();
		}

		public static string to_string(ICollection value)
		{
			StringBuilder result = new StringBuilder("");
			result.Append("[ ");
			bool first_time = true;
			foreach (object o in value)
			{
				if (first_time)
					first_time = false;
				else
					result.Append(", ");
				result.Append(to_string(o));
			}

			result.Append(" ]");
			return result.ToString();
		}

		#endregion Static Methods
	}
}
