/*
 * Three serializable value types wrap decimal, bool and TimeSpan with a separate not-null flag, so
 * a missing value can be held in a struct. Each follows the same pattern: a static Null instance
 * built in the static constructor, Parse that maps an empty string to Null, ToString that prints
 * an empty string for Null, and an implicit conversion in from the plain type with an explicit one
 * back out. In equality and ordering, Null equals only Null and sorts below every value. The
 * decimal and bool types also convert both ways with their SqlTypes counterparts, turning SQL null
 * into Null and back.
 */
using csdecimal = System.Decimal;
using sqldecimal = System.Data.SqlTypes.SqlDecimal;
using csstring = System.String;

namespace torrirex.utils
{
	/// <summary>
	/// A default-constructed instance has is_not_null_ false, so it is null and compares equal to
	/// Null.
	/// </summary>
	[System.Serializable()]
	public struct nullable_decimal : System.Data.SqlTypes.INullable, System.IComparable, System.IFormattable
	{
		public static torrirex.utils.nullable_decimal Null;

		/// <summary>
		/// Raw stored decimal. Read it through value_, which hides it when the instance is null.
		/// </summary>
		private decimal value__;

		/// <summary>
		/// Stored as "not null" so that the struct's default false state means null.
		/// </summary>
		bool is_not_null_;

		/// <summary>
		/// With notnull false the given decimal is still stored, but every public getter reports 0
		/// instead.
		/// </summary>
		public nullable_decimal(bool notnull, csdecimal a)
		{
			is_not_null_ = notnull;
			value__ = a;
		}
		public nullable_decimal(csdecimal a)
			: this(true, a)
		{
		}

		/// <summary>
		/// A null instance returns 0 rather than throwing, so check IsNull when 0 is a meaningful
		/// value.
		/// </summary>
		public csdecimal Value
		{
			get { return this.value_; }
		}
		public csdecimal value
		{
			get { return this.value_; }
		}

		/// <summary>
		/// Relies on the implicit conversion to SqlDecimal below, so a null instance yields
		/// SqlDecimal.Null.
		/// </summary>
		public sqldecimal sql_value
		{
			get { return this; }
		}

		public bool IsNull
		{
			get { return !is_not_null_; }
		}

		public csdecimal as_decimal()
		{
			return value_;
		}

		/// <summary>
		/// Any exception thrown by values_helper.localized_string2decimal is not caught here.
		/// </summary>
		public static nullable_decimal Parse(string str)
		{
			if (values_helper.is_empty(str))
				return Null;

			return new nullable_decimal(values_helper.localized_string2decimal(str));
		}

		public override string ToString()
		{
			if (IsNull)
			{
				return "";
			}
			else
			{
				return this.value_.ToString();
			}
		}
		public string ToString(string format, System.IFormatProvider formatProvider)
		{
			if (IsNull)
			{
				return "";
			}
			else
			{
				return this.value_.ToString(format, formatProvider);
			}
		}

		// decimal to nullable_decimal
		public static implicit operator nullable_decimal(csdecimal x)
		{
			return new nullable_decimal(x);
		}
		// nullable_decimal to decimal
		public static explicit operator csdecimal(nullable_decimal x)
		{
			// A null instance casts to 0, not to an exception.
			return x.value_;
		}
		// nullable_decimal to decimal?
		public static implicit operator System.Nullable<csdecimal>(nullable_decimal x)
		{
			// Unlike the explicit decimal cast, this keeps null as null.
			if (x.IsNull)
			{
				return null;
			}
			return x.value_;
		}
		// decimal? to nullable_decimal
		public static implicit operator nullable_decimal(System.Nullable<csdecimal> x)
		{
			return x.HasValue ? new nullable_decimal(x.Value) : nullable_decimal.Null;
		}
		// SqlDecimal to nullable_decimal
		public static implicit operator nullable_decimal(sqldecimal x)
		{
			return x.IsNull ? nullable_decimal.Null : new nullable_decimal(x.Value);
		}
		// nullable_decimal to SqlDecimal
		public static implicit operator sqldecimal(nullable_decimal x)
		{
			return x.IsNull ? sqldecimal.Null : new sqldecimal(x.value_);
		}

		public override bool Equals(object obj)
		{
			return obj is nullable_decimal && Equals((nullable_decimal)obj);
		}
		public bool Equals(nullable_decimal obj)
		{
			// Two nulls are equal whatever raw value they hold, and a null never equals a
			// non-null, even a non-null 0 whose value_ matches.
			return is_not_null_ == obj.is_not_null_
				&& (IsNull || value_ == obj.value_);
		}
		public static bool operator ==(nullable_decimal x, nullable_decimal y)
		{
			return x.Equals(y);
		}
		public static bool operator !=(nullable_decimal x, nullable_decimal y)
		{
			return !x.Equals(y);
		}
		public override int GetHashCode()
		{
 			// Every null hashes to 0, consistent with Equals treating all nulls as equal.
 			return IsNull ? 0 : value_.GetHashCode();
		}
		
		
		/// <summary>
		/// Masks value__ so that no caller sees the raw value of a null instance.
		/// </summary>
		private decimal value_
		{
			get
			{
				if ( ! is_not_null_)
					return 0;
				return value__;
			}
		}

		static nullable_decimal()
		{
			// Null keeps a raw value that value_ never exposes, so Null.Value reads 0.
			Null = new nullable_decimal(false, -79228162514264337593543950335M);
		}


		public int CompareTo(object value)
		{
			// A null reference or any other type, including a boxed plain decimal, throws
			// ArgumentException.
			if (!(value is nullable_decimal))
			{
				throw new System.ArgumentException();
			}
			nullable_decimal valueObj = (nullable_decimal)value;
			// Null sorts first: Null.CompareTo(5) gives -1, 5 against Null gives 1, and two nulls
			// give 0.
			if (this.IsNull)
			{
				if (!valueObj.IsNull)
				{
					return -1;
				}
				return 0;
			}
			if (valueObj.IsNull)
			{
				return 1;
			}
			return csdecimal.Compare(this.value, valueObj.value);
		}
	}


	[System.Serializable()]
	public struct nullable_bool : System.Data.SqlTypes.INullable, System.IComparable
	{
		public static torrirex.utils.nullable_bool Null;

		/// <summary>
		/// Unlike nullable_decimal, the stored value is returned unmasked, so Value of a null
		/// instance is whatever the constructor received. Null holds false.
		/// </summary>
		bool value_;
		bool is_not_null_;

		public nullable_bool(bool notnull, bool a)
		{
			this.is_not_null_ = notnull;
			this.value_ = a;
		}
		public nullable_bool(bool a)
			: this(true, a)
		{
		}

		public bool Value
		{
			get { return this.value_; }
		}
		public bool value
		{
			get { return this.value_; }
		}

		public System.Data.SqlTypes.SqlBoolean sql_value
		{
			get { return this; }
		}

		public bool IsNull
		{
			get { return !this.is_not_null_; }
		}

		public bool as_bool()
		{
			return value_;
		}

		/// <summary>
		/// Returns null_value for a null instance, e.g. Null.as_bool(true) gives true while
		/// Null.as_bool() gives false.
		/// </summary>
		public bool as_bool(bool null_value)
		{
			if ( ! this.is_not_null_ )
				return null_value;

			return value_;
		}

		public static nullable_bool Parse(string str)
		{
			if (values_helper.is_empty(str))
				return Null;

			// Boolean.Parse accepts only "true" or "false", ignoring case and surrounding
			// whitespace. Other text throws FormatException.
			return new nullable_bool(System.Boolean.Parse(str));
		}

		public override string ToString()
		{
			if (IsNull)
			{
				return "";
			}
			else
			{
				return value_.ToString();
			}
		}


		// boolean to nullable_bool
		public static implicit operator nullable_bool(bool x)
		{
			return new nullable_bool(x);
		}
		// nullable_bool to boolean
		public static explicit operator bool(nullable_bool x)
		{
			// A null instance casts to its stored value, which is false for Null.
			return x.value_;
		}
		// SqlBoolean to nullable_bool
		public static implicit operator nullable_bool(System.Data.SqlTypes.SqlBoolean x)
		{
			return x.IsNull ? nullable_bool.Null : new nullable_bool(x.Value);
		}
		// nullable_bool to SqlBoolean
		public static implicit operator System.Data.SqlTypes.SqlBoolean(nullable_bool x)
		{
			return x.IsNull ? System.Data.SqlTypes.SqlBoolean.Null : new System.Data.SqlTypes.SqlBoolean(x.value_);
		}

		public override bool Equals(object obj)
		{
			return obj is nullable_bool && Equals((nullable_bool)obj);
		}
		public bool Equals(nullable_bool obj)
		{
			// Null flags must match first, so Null differs from a non-null false.
			return is_not_null_ == obj.is_not_null_
				&& (IsNull || value_ == obj.value_);
		}
		public static bool operator ==(nullable_bool x, nullable_bool y)
		{
			return x.Equals(y);
		}
		public static bool operator !=(nullable_bool x, nullable_bool y)
		{
			return !x.Equals(y);
		}
		public override int GetHashCode()
		{
			return IsNull ? 0 : value_.GetHashCode();
		}
		static nullable_bool()
		{
			Null = new nullable_bool(false, false);
		}


		public int CompareTo(object value)
		{
			if (!(value is nullable_bool))
			{
				throw new System.ArgumentException();
			}
			nullable_bool valueObj = (nullable_bool)value;
			if (this.IsNull)
			{
				if (!valueObj.IsNull)
				{
					return -1;
				}
				return 0;
			}
			if (valueObj.IsNull)
			{
				return 1;
			}
			// Order is null, then false, then true. For example, false compared with true gives
			// -1.
			if (this.value == valueObj.value)
			{
				return 0;
			}
			if (this.value == false)
			{
				return -1;
			}
			return 1;
		}
	}

	/// <summary>
	/// Unlike the other two types, this one has no SqlTypes conversion and no IFormattable
	/// ToString.
	/// </summary>
	[System.Serializable()]
	public struct nullable_timespan : System.Data.SqlTypes.INullable, System.IComparable
	{
		public static torrirex.utils.nullable_timespan Null;

		System.TimeSpan value_;
		bool is_not_null_;

		public nullable_timespan(bool notnull, System.TimeSpan a)
		{
			this.is_not_null_ = notnull;
			this.value_ = a;
		}
		public nullable_timespan(System.TimeSpan a)
			: this(true, a)
		{
		}

		public System.TimeSpan Value
		{
			get { return this.value_; }
		}
		public System.TimeSpan value
		{
			get { return this.value_; }
		}

		public bool IsNull
		{
			get { return !this.is_not_null_; }
		}

		public System.TimeSpan as_timespan()
		{
			return value_;
		}

		public static nullable_timespan Parse(string str)
		{
			if (values_helper.is_empty(str))
				return Null;

			// TimeSpan.Parse reads forms such as "1.02:03:04" and throws on malformed or
			// out-of-range text.
			return new nullable_timespan(System.TimeSpan.Parse(str));
		}

		public override string ToString()
		{
			if (IsNull)
			{
				return "";
			}
			else
			{
				return value_.ToString();
			}
		}


		// TimeSpan to nullable_timespan
		public static implicit operator nullable_timespan(System.TimeSpan x)
		{
			return new nullable_timespan(x);
		}
		// nullable_timespan to TimeSpan
		public static explicit operator System.TimeSpan(nullable_timespan x)
		{
			// No masking here, so Null casts to TimeSpan.Zero.
			return x.value_;
		}

		public override bool Equals(object obj)
		{
			return obj is nullable_timespan && Equals((nullable_timespan)obj);
		}
		public bool Equals(nullable_timespan obj)
		{
			// Nulls compare equal regardless of stored TimeSpan.
			return is_not_null_ == obj.is_not_null_
				&& (IsNull || value_ == obj.value_);
		}
		public static bool operator ==(nullable_timespan x, nullable_timespan y)
		{
			return x.Equals(y);
		}
		public static bool operator !=(nullable_timespan x, nullable_timespan y)
		{
			return !x.Equals(y);
		}
		public override int GetHashCode()
		{
			return IsNull ? 0 : value_.GetHashCode();
		}
		static nullable_timespan()
		{
			Null = new nullable_timespan(false, System.TimeSpan.Zero);
		}


		public int CompareTo(object value)
		{
			if (!(value is nullable_timespan))
			{
				throw new System.ArgumentException();
			}
			nullable_timespan valueObj = (nullable_timespan)value;
			// Same ordering as the other types: null before any duration, including negative ones.
			if (this.IsNull)
			{
				if (!valueObj.IsNull)
				{
					return -1;
				}
				return 0;
			}
			if (valueObj.IsNull)
			{
				return 1;
			}
			return System.TimeSpan.Compare(this.value, valueObj.value);
		}
	}

}
