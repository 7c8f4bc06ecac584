/*
 * Extension helpers that turn nullable and SQL-typed values into plain values with defaults,
 * convert between Nullable<T> and System.Data.SqlTypes, read dictionaries with a fallback, and
 * format decimals with the context culture.
 */
using System;
using System.Data.SqlTypes;

namespace torrirex.utils
{
	public static class values_helper_extensions
  {
    /// <summary>
    /// Returns default_value for a null dictionary or an absent key; a null key still reaches
    /// ContainsKey, which throws.
    /// </summary>
    public static V Get<K, V>(this System.Collections.Generic.Dictionary<K, V> dic, K key, V default_value)
    {
      if (dic == null)
      {
        return default_value;
      }
      else
      {
        if (!dic.ContainsKey(key))
        {
          return default_value;
        }
        else
        {
          return dic[key];
        }
      }
    }
    
    public static bool not_0(
      this nullable_int num
      )
    {
      // True only when num is set and not zero.
      return !num.IsNull && num != (nullable_int)0;
    }

    public static int as_int(this Nullable<int> i)
    {
      if (!i.HasValue)
        return 0;
      return i.Value;
    }

    public static DateTime as_datetime(this Nullable<DateTime> i)
    {
      // A missing date becomes DateTime.MinValue.
      if (!i.HasValue)
        return new DateTime();
      return i.Value;
    }

    public static bool IsNull<T>(this Nullable<T> v) where T : struct 
    {
      return !v.HasValue;
    }

    public static SqlDecimal to_sql_decimal(this Nullable<decimal> v)
    {
      if( !v.HasValue )
        return SqlDecimal.Null;
      return new SqlDecimal(v.Value);
    }

    public static SqlDecimal to_sql_int32(this Nullable<int> v)
    {
      // SqlInt32.Null converts to SqlDecimal.Null; any other value widens to a decimal.
      return (SqlDecimal)(v.HasValue? new SqlInt32(v.Value): SqlInt32.Null);
    }

    public static string format(this decimal v, int d)
    {
      // The culture's number format is cloned so that changing the digit count leaves the shared
      // culture object untouched. For example, 3.14159m with d = 2 gives "3.14", using that
      // culture's decimal separator.
      System.Globalization.NumberFormatInfo currency_cloned = (System.Globalization.NumberFormatInfo)torrirex.utils.localization_common.context_culture.NumberFormat.Clone();
      currency_cloned.NumberDecimalDigits = d;
      return v.ToString("F", currency_cloned);
    }

    public static decimal as_decimal(this Nullable<decimal> i)
    {
      if (!i.HasValue)
        return new decimal(0);
      return i.Value;
    }

    public static Nullable<decimal> to_nullable(this SqlDecimal v)
    {
      return (!v.IsNull)? new Nullable<decimal>(v.Value): null;
    }

    public static Nullable<bool> to_nullable(this SqlBoolean v)
    {
      return (!v.IsNull)? new Nullable<bool>(v.Value): null;
    }

    public static Nullable<int> to_nullable(this SqlInt32 v)
    {
      return (!v.IsNull)? new Nullable<int>(v.Value): null;
    }
  }
}
