/*
 * Wraps a database tag stored as Base64 of its UTF-8 text, exposing the decoded value and whether
 * any tag is stored at all.
 */
using System;
using System.Text;

namespace torrirex.appserver.cfg
{
	public class database_tag
	{
		internal string encoded_value { get; private set; }

		public string value
		{
			get
			{
				// A stored value that is not valid Base64 makes this getter throw FormatException.
				return !string.IsNullOrEmpty(encoded_value) ? decode(encoded_value) : "";
			}
		}

		public bool empty
		{
			get
			{
				return string.IsNullOrEmpty(encoded_value);
			}
		}

		public database_tag(string encoded_value)
		{
			this.encoded_value = encoded_value;
		}

		public static database_tag create_from_plain(string v)
		{
			return new database_tag(encode(v));
		}

		internal static string encode(string data)
		{
			// Null and empty are returned as given, so a null input stays null.
			if (string.IsNullOrEmpty(data))
			{
				return data;
			}

			return Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
		}

		internal static string decode(string data)
		{
			if (string.IsNullOrEmpty(data))
			{
				return data;
			}

			return Encoding.UTF8.GetString(Convert.FromBase64String(data));
		}



	}
}
