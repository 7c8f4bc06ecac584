/*
 * Wraps an int with a separate not-null flag and converts it to and from int, int? and SqlInt32,
 * so a missing number becomes SqlInt32.Null or a null int?. Equality, hashing and ordering ignore
 * the number stored in a null instance, and nulls sort before every number.
 */
using System;
using System.Data.SqlTypes;

namespace torrirex.utils
{
	[Serializable]
	public struct nullable_int : INullable, IComparable, IFormattable
	{
		public static nullable_int Null;
		private int value_;
		private bool is_not_null_;

		static nullable_int()
		{
			// Null stores -1, but default(nullable_int) stores 0 with the flag false. Both are
			// null and compare equal, yet Value and the int cast report -1 and 0 respectively.
			Null = new nullable_int(false, -1);
		}

		public nullable_int(bool notnull, int a)
		{
			is_not_null_ = notnull;
			value_ = a;
		}
		public nullable_int(int a): this(true, a)
		{
		}
		
		public int Value
		{
			get { return value_; }
		}

		public int value
		{
			get { return value_; }
		}

		public SqlInt32 sql_value
		{
			get { return (SqlInt32) this; }
		}

		public Boolean IsNull
		{
			get { return !is_not_null_; }
		}

		public int as_int()
		{
			return value_;
		}

		public static nullable_int Parse(string str)
		{
			if (values_helper.is_empty(str))
			{
				return Null;
			}
			// int.Parse throws on non-numeric text or on values outside the int range, for example
			// "3000000000".
			return new nullable_int(int.Parse(str));
		}

		public override string ToString ()
		{
			return IsNull ? "" : value_.ToString();
		}

		public string ToString(string format, System.IFormatProvider formatProvider)
		{
			return IsNull ? "" : value_.ToString(format, formatProvider);
		}

		public static implicit operator nullable_int (int x) {
			return new nullable_int (x);
		}
		
		public static explicit operator int (nullable_int x) {
			return x.value_;
		}
		
		public static implicit operator int?(nullable_int x) {
			// Null becomes a null int?, the reverse of the conversion below, so a round trip
			// through int? keeps the null state.
			return x.IsNull ? null : new Nullable<int>(x.value_);
		}

		public static implicit operator nullable_int(int? x)
		{
			// The GetValueOrDefault argument is never used here because HasValue has already been
			// checked.
			return x.HasValue ? new nullable_int(x.GetValueOrDefault(0)) : nullable_int.Null;
		}

		public static implicit operator nullable_int (SqlInt32 x)
		{
			return x.IsNull ? Null : new nullable_int(x.Value);
		}

		public static implicit operator SqlInt32(nullable_int x) {
			return x.IsNull ? SqlInt32.Null : new SqlInt32(x.value_);
		}

		public override bool Equals (object obj)
		{
			return obj is nullable_int && Equals((nullable_int) obj);
		}

		public bool Equals (nullable_int obj)
		{
			return is_not_null_ == obj.is_not_null_ && (IsNull || value_ == obj.value_);
		}

		public static bool operator == (nullable_int x, nullable_int y)
		{
			return x.Equals(y);
		}

		public static bool operator != (nullable_int x, nullable_int y)
		{
			return !x.Equals(y);
		}

		public override int GetHashCode ()
		{
			return IsNull ? 0 : value_.GetHashCode();
		}

		#region IComparable Members

		public int CompareTo(object value)
		{
			if (!(value is nullable_int))
			{
				throw new ArgumentException();
			}

			nullable_int other = ((nullable_int)value);

			if (IsNull)
			{
				// Null ranks below every number, and two nulls are equal.
				return other.IsNull ? 0 : -1;
			}
			else if (other.IsNull)
			{
				return 1;
			}
			else
			{
				// Explicit branches give exactly -1, 0 or 1; for 3 compared with 7 the first
				// branch returns -1.
				if (this.value < other.value)
				{
					return -1;
				}
				else if (this.value > other.value)
				{
					return 1;
				}
				else
				{
					return 0;
				}
			}
		}

		#endregion
	}
}
