/*
 * Wraps a string with a not-null flag and converts it to and from string and SqlString, mapping
 * null to SqlString.Null. Equality, hashing and ordering treat all null instances as one value
 * that sorts first.
 */
using System;
using System.Data.SqlTypes;

namespace torrirex.utils
{
	[Serializable]
	public struct nullable_string : INullable, IComparable
	{
		public static nullable_string Null;
		private string value_;
		private bool is_not_null_;

		static nullable_string()
		{
			Null = new nullable_string(false, string.Empty);
		}

		public nullable_string(bool notnull, string a)
		{
			is_not_null_ = notnull;
			value_ = a;
		}
		/// <summary>
		/// Only a null reference gives a null instance; an empty string stays non-null, although
		/// ToString returns "" for both.
		/// </summary>
		public nullable_string(string a): this(null != a, a)
		{
		}
		
		public string Value
		{
			get { return value_; }
		}

		public string value
		{
			get { return value_; }
		}

		public SqlString sql_value
		{
			// Passes the text through values_helper.replace_eols_chars with "\r" before
			// converting, whereas the implicit SqlString operator converts value_ unchanged, so
			// the two can yield different SqlStrings.
			get { return IsNull ? SqlString.Null : (SqlString) values_helper.replace_eols_chars(value_, "\r"); }
		}

		public Boolean IsNull
		{
			get { return !is_not_null_; }
		}

		public string as_string()
		{
			return value_;
		}

		public override string ToString ()
		{
			return IsNull ? "" : value_.ToString ();
		}

		public static implicit operator nullable_string (string x) {
			return new nullable_string (x);
		}
		
		public static explicit operator string (nullable_string x) {
			return x.value_;
		}
		
		public static implicit operator nullable_string (SqlString x)
		{
			return x.IsNull ? Null : new nullable_string(x.Value);
		}

		public static implicit operator SqlString(nullable_string x) {
			return x.IsNull ? SqlString.Null : new SqlString(x.value_);
		}

		public override bool Equals (object obj)
		{
			return obj is nullable_string && Equals((nullable_string) obj);
		}

		public bool Equals (nullable_string obj)
		{
			// Non-null values are matched with ordinal string ==, whereas CompareTo orders them
			// with the culture-sensitive string.Compare.
			return is_not_null_ == obj.is_not_null_ && (IsNull ||value_ == obj.value_);
		}

		public static bool operator == (nullable_string x, nullable_string y)
		{
			return x.Equals(y);
		}

		public static bool operator != (nullable_string x, nullable_string y)
		{
			return !x.Equals(y);
		}

		public override int GetHashCode ()
		{
			return IsNull ? 0 : value_.GetHashCode ();
		}

		#region IComparable Members

		public int CompareTo(object value)
		{
			if (!(value is nullable_string))
			{
				throw new ArgumentException();
			}

			nullable_string other = ((nullable_string)value);

			if (IsNull)
			{
				// Null ranks below every string, including the empty string.
				return other.IsNull ? 0 : -1;
			}
			else if (other.IsNull)
			{
				return 1;
			}
			else
			{
				return string.Compare(this.value, other.value); 
			}
		}

		#endregion
	}
}
