/*
 * Wraps a DateTime with a separate not-null flag so a date can also be null and still convert to
 * and from DateTime, DateTime? and SqlDateTime. Equality, hashing and ordering treat every null
 * instance as the same value, whatever date it stores, and null sorts before any date.
 */
using System;
using System.Data.SqlTypes;

namespace torrirex.utils
{
	[Serializable]
	public struct nullable_datetime : INullable, IComparable, IFormattable
	{
		/// <summary>
		/// Shared non-null instance holding a fixed date, set once in the static constructor.
		/// </summary>
		public static nullable_datetime magic_day;
		public static nullable_datetime Null;
		private DateTime value_;
		/// <summary>
		/// False in a default-initialised struct, so default(nullable_datetime) reads as null.
		/// </summary>
		private bool is_not_null_;

		static nullable_datetime()
		{
			magic_day = new nullable_datetime(new DateTime (1966, 2, 12));
			Null = new nullable_datetime(false, DateTime.MinValue);
		}

		public nullable_datetime(bool notnull, DateTime a)
		{
			is_not_null_ = notnull;
			value_ = a;
		}

		/// <summary>
		/// With no value, stores the date kept in Null (DateTime.MinValue) and marks the instance
		/// null.
		/// </summary>
		public nullable_datetime(DateTime? a) : this(a.HasValue, a.GetValueOrDefault (nullable_datetime.Null.as_datetime ()))
		{
		}
        
		public nullable_datetime(DateTime a): this(true, a)
		{
		}
		
		public DateTime Value
		{
			get { return value_; }
		}

		public DateTime value
		{
			get { return value_; }
		}

		/// <summary>
		/// A non-null date below the SqlDateTime minimum, such as DateTime.MinValue, makes this
		/// conversion throw; null instances become SqlDateTime.Null instead.
		/// </summary>
		public SqlDateTime sql_value
		{
			get { return (SqlDateTime) this; }
		}

		public Boolean IsNull
		{
			get { return !is_not_null_; }
		}

		public DateTime as_datetime()
		{
			return value_;
		}

		public static nullable_datetime Parse(string str)
		{
			// Empty input as judged by values_helper.is_empty yields Null; any other text goes to
			// DateTime.Parse, which throws on text it cannot read.
			if (values_helper.is_empty(str))
			{
				return Null;
			}
			return new nullable_datetime(DateTime.Parse(str));
		}

		public override string ToString ()
		{
			return IsNull ? "" : value_.ToString();
		}

		public string ToString(string format, System.IFormatProvider formatProvider)
		{
			return IsNull ? "" : value_.ToString(format, formatProvider);
		}

		public static implicit operator nullable_datetime (DateTime x) {
			return new nullable_datetime (x);
		}

		public static implicit operator nullable_datetime(DateTime? x) {
			return new nullable_datetime(x);
		}
        
		public static explicit operator DateTime (nullable_datetime x) {
			return x.value_;
		}
		
		public static implicit operator nullable_datetime (SqlDateTime x)
		{
			return x.IsNull ? Null : new nullable_datetime(x.Value);
		}

		public static implicit operator SqlDateTime(nullable_datetime x) {
			return x.IsNull ? SqlDateTime.Null : new SqlDateTime(x.value_);
		}

		public override bool Equals (object obj)
		{
			return obj is nullable_datetime && Equals ((nullable_datetime)obj);
		}

		public bool Equals (nullable_datetime obj)
		{
			// Dates are compared only when both sides are non-null, so new
			// nullable_datetime(false, X) equals Null for any date X.
			return is_not_null_ == obj.is_not_null_ && (IsNull ||value_ == obj.value_);
		}

		public static bool operator == (nullable_datetime x, nullable_datetime y)
		{
			return x.Equals(y);
		}

		public static bool operator != (nullable_datetime x, nullable_datetime y)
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
			// Throws for a null reference or for any other type.
			if (!(value is nullable_datetime))
			{
				throw new ArgumentException();
			}

			nullable_datetime other = ((nullable_datetime)value);

			if (IsNull)
			{
				// Null ranks below every date, and two nulls are equal.
				return other.IsNull ? 0 : -1;
			}
			else if (other.IsNull)
			{
				return 1;
			}
			else
			{
				return DateTime.Compare(this.value, other.value); 
			}
		}

		#endregion
	}
}
