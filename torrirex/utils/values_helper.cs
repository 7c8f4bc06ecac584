/*
 * Converts values between text, CLR types, SqlTypes, project nullable wrappers and ADO.NET DBNull,
 * with most parsers swallowing failures and returning a default or a Null value instead of
 * throwing. The null tests is_null and is_empty underlie the if_null, add_notnull and conversion
 * helpers, so a value counts as missing when it is null, DBNull, or an INullable reporting IsNull.
 * Decimal parsing comes in current-culture, context-culture and SqlTypes forms, and
 * localized_string2decimal and is_decimal accept either comma or dot as the decimal mark. Further
 * helpers join paths, format times and durations for HTML, check a decimal against SQL precision
 * and scale, and tag values with a one-letter prefix. The prop class copies one object's property
 * onto another's by name, and thread_storage keeps a separate dictionary per thread.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlTypes;
using System.Data;
using System.Reflection;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using System.Collections;
using System.Data.SqlClient;
using System.Security;
using Castle.DynamicProxy;
using System.Security.Cryptography;
using torrirex.messages;

using algorithms = torrirex.utils.algorithms;

namespace torrirex.utils
{
    public class values_helper
    {
        static mapper< string, int > bt = null;

        /// <summary>
        /// Combines the parts left to right with Path.Combine, starting from an empty string, so no
        /// parts give "" and a rooted part drops everything before it; ("a", "b", "c") gives a\b\c
        /// with the Windows separator.
        /// </summary>
        public static string join_paths( params string[] paths )
        {
            string path = "";

            foreach( string path_part in paths )
            {
                path = Path.Combine( path, path_part );
            }

            return path;
        }
        public static int string2int( string value )
        {
            return string2int( value, 0 );
        }

        /// <summary>
        /// Null or empty text gives default_value, and so does any text int.Parse rejects,
        /// including values outside the int range; "12" gives 12, while "12.5" or "abc" give
        /// default_value.
        /// </summary>
        public static int string2int( string value, int default_value )
        {
            try
            {
                return string.IsNullOrEmpty( value ) ? default_value : int.Parse( value );
            }
            catch
            {
                return default_value;
            }
        }

        /// <summary>
        /// A value is null when it is a null reference, DBNull, or an INullable such as
        /// SqlInt32.Null whose IsNull is true; the other helpers use this as their shared test for
        /// a missing value.
        /// </summary>
        public static bool is_null( object value )
        {
            return value == null || 
                    ( value is INullable && ( value as INullable ).IsNull ) ||
                    value is DBNull;
        }

        /// <summary>
        /// The is_null test runs first, so ToString is never called on a null reference;
        /// whitespace-only text also counts as empty.
        /// </summary>
        public static bool is_null_or_empty_string( object val )
        {
            return is_null( val ) || is_empty( val.ToString() );
        }

        public static bool is_empty( INullable value )
        {
            return value == null || value.IsNull || is_empty( value.ToString() );
        }

        public static bool is_empty( string value )
        {
            return value == null || value.Trim() == "";
        }

        public static bool is_empty( Guid value )
        {
            return value == Guid.Empty;	
        }

        /// <summary>
        /// Dispatches on the runtime type in the order Guid, string, INullable; any other non-null
        /// value, such as the int 0, is never empty.
        /// </summary>
        public static bool is_empty( object value )
        {
            if( value is Guid )
            {
                return is_empty( (Guid)value );
            }
            if( value is string )
            {
                return is_empty( (string)value );
            }
            if( value is INullable )
            {
                return is_empty( (INullable)value );
            }
            return value == null;
        }

        /// <summary>
        /// Null becomes DBNull.Value for ADO.NET; otherwise the wrapped value is read from the
        /// property named "value" through untyped_object.get_property.
        /// </summary>
        public static object sqlany2ado( INullable value )
        {
            return value.IsNull ? (object)DBNull.Value : untyped_object.get_property( value, "value" );
        }

        /// <summary>
        /// Null maps to "" here, while ado2string maps a null to null.
        /// </summary>
        public static string sqlany2string( INullable value )
        {
            return value.IsNull ? "" : value.ToString();
        }

        /// <summary>
        /// Null, DBNull and INullable nulls give null rather than an empty string; anything else
        /// goes through Convert.ToString.
        /// </summary>
        public static string ado2string( object value )
        {
            return is_null( value ) || value == DBNull.Value ? null : Convert.ToString( value );
        }

       public static SqlString ado2sqlstring( object a )
        {
            return (SqlString) a.ToString();
        }
        
        /// <summary>
        /// This and the next two pass the value's text to the str2sql parsers, so text they cannot
        /// read comes back as the Sql type's Null.
        /// </summary>
        public static SqlDecimal ado2sqldecimal( object a )
        {
            return str2sqldecimal( a.ToString() );
        }

        public static SqlInt32 ado2sqlint( object a )
        {
            return str2sqlint( a.ToString() );
        }

        public static SqlBoolean ado2sqlbool( object a )
        {
            return str2sqlbool( a.ToString() );
        }

        public static int to_int( SqlInt32 value )
        {
            return to_int( value, 0 );
        }

        /// <summary>
        /// SqlInt32.Null gives ifnull, which is 0 in the one-argument overload.
        /// </summary>
        public static int to_int( SqlInt32 value, int ifnull )
        {
            return value.IsNull ? ifnull : value.Value;
        }

        /// <summary>
        /// Returns the decimal value, or 0 when null, through to_decimal.
        /// </summary>
        public static decimal to_int( SqlDecimal value )
        {
            return to_decimal( value, 0 );
        }

        public static decimal to_decimal( SqlDecimal value, decimal ifnull )
        {
            return value.IsNull ? ifnull : value.Value;
        }

        /// <summary>
        /// Parses with the context culture and NumberStyles.Float, which allows a sign, surrounding
        /// whitespace, a decimal mark and an exponent but no group separators; blank and unparsable
        /// text both give null.
        /// </summary>
        public static decimal? localized_string2decimal_or_null( string value )
        {
            if ( string_tools.IsNullOrEmpty( value ) )
            {
                return null;
            }

            decimal result = 0;

            if ( decimal.TryParse( value, NumberStyles.Float, localization_common.context_culture, out result ) )
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Same parse as above, but only blank input gives null; unparsable text throws an
        /// ArgumentException naming the value.
        /// </summary>
        public static decimal? localized_string2decimal_or_exception( string value )
        {
            if ( string_tools.IsNullOrEmpty( value ) )
            {
                return null;
            }

            decimal result = 0;

            if ( decimal.TryParse( value, NumberStyles.Float, localization_common.context_culture, out result ) )
            {
                return result;
            }

            throw new ArgumentException( string_tools.format( "'{0}' is not valid value for a decimal.", value ) );
        }

        public static decimal localized_string2decimal( string value )
        {
            return localized_string2decimal( value, (decimal)0.0 );
        }

        /// <summary>
        /// The text is first normalized by get_decimal_string, so "1,5" and "1.5" both read as 1.5
        /// whatever the culture's decimal mark; text with group separators such as "1,000.5" ends
        /// up with two decimal marks, fails and gives default_value.
        /// </summary>
        public static decimal localized_string2decimal( string value, decimal default_value )
        {
            try
            {
                return decimal.Parse( get_decimal_string( value ), NumberStyles.Float, localization_common.context_culture );
            }
            catch
            {
                return default_value;
            }
        }

        public static decimal string2decimal( string value )
        {
            return string2decimal( value, (decimal)0.0 );
        }

        /// <summary>
        /// Unlike the localized variants, decimal.Parse here uses the current thread culture with
        /// no comma or dot normalization; null or bad text gives default_value.
        /// </summary>
        public static decimal string2decimal( string value, decimal default_value )
        {
            try
            {
                return decimal.Parse( value );
            }
            catch
            {
                return default_value;
            }
        }

		/// <summary>
		/// Blank and unparsable text both give SqlDecimal.Null instead of an exception.
		/// </summary>
		public static SqlDecimal str2sqldecimal( string value )
		{
			if( string.IsNullOrEmpty( value ) )
            {
				return SqlDecimal.Null;
            }
			
            try
            {
				// Commas are turned into dots first, so "12,5" and "12.5" both give 12.5.
				return SqlDecimal.Parse( value.Replace( ",", "." ) );
			}
			catch
			{
				return SqlDecimal.Null;
			}
		}

		public static string sqldecimal2string( SqlDecimal value )
		{
			// Always two decimal places in the current culture, so 7 gives "7.00"; null gives "".
			return value.IsNull ? "" : string.Format( "{0:0.00}", value.Value );
		}

		/// <summary>
		/// Blank and unparsable text, including out-of-range numbers, give SqlInt32.Null.
		/// </summary>
		public static SqlInt32 str2sqlint( string value )
		{
			if( string.IsNullOrEmpty( value ) )
            {
				return SqlInt32.Null;
            }

            try
            {
				return SqlInt32.Parse( value );
			}
			catch
			{
				return SqlInt32.Null;
			}
		}

		/// <summary>
		/// SqlBoolean.Parse decides which texts are accepted; blank or rejected text gives
		/// SqlBoolean.Null and no exception escapes.
		/// </summary>
		public static SqlBoolean str2sqlbool( string value )
		{
			if( string.IsNullOrEmpty( value ) )
            {
				return SqlBoolean.Null;
            }

            try
            {
				return SqlBoolean.Parse( value );
			}
			catch
			{
				return SqlBoolean.Null;
			}
		}

		public static SqlString str2sqlstring( string value )
		{
			// Only a null reference becomes SqlString.Null; an empty string stays an empty,
			// non-null SqlString.
			return value == null ? SqlString.Null : new SqlString( value );
		}

		public static SqlDateTime str2sqldate( string value )
		{
			return str2sqldate( value, false );
		}

		/// <summary>
		/// use_web_convert picks datetime_utils.get_localized_date, otherwise SqlDateTime.Parse is
		/// used; any exception, including a date outside the SqlDateTime range, gives
		/// SqlDateTime.Null.
		/// </summary>
		public static SqlDateTime str2sqldate( string value, bool use_web_convert )
		{
            if ( string.IsNullOrEmpty( value ) )
            {
                return SqlDateTime.Null;
            }

            try
            {
                if ( use_web_convert )
                {
                    return datetime_utils.get_localized_date( value );
                }
                else
                {
                    return SqlDateTime.Parse( value );
                }
            }
            catch
            {
                return SqlDateTime.Null;
            }
        }

		public static string sqldate2string( SqlDateTime value )
		{
            // Formatting is delegated to datetime_utils.get_localized_string; null gives "".
            return value.IsNull ? "" : datetime_utils.get_localized_string( value.Value );
		}

		/// <summary>
		/// Each string goes through string2int, so unparsable entries become 0 rather than being
		/// dropped; a null sequence gives null.
		/// </summary>
		public static IEnumerable< int > string2int_array( IEnumerable< string > values )
        {
			if( values == null )
            {
				return null;
            }

            mapper< string, int > bt = new mapper< string, int >( o => string2int( o ) );

            return algorithms.map( values, bt );
		}

        /// <summary>
        /// The delimiter is a regular expression pattern, so characters such as "|" or "." must be
        /// escaped; empty or bad pieces become 0, so "1,,x,3" with "," gives [1, 0, 0, 3].
        /// </summary>
        public static int[] string2int_array( string value, string delimeter )
        {
            if ( string.IsNullOrEmpty( value ) )
                return null;

            List< int > result = new List< int >();

            foreach ( string s in Regex.Split( value, delimeter ) )
            {
                result.Add( string2int( s ) );
            }

            return result.ToArray();
        }

        public static string int_array2string( int[] array, string delimeter )
        {
            if ( array == null || delimeter == null )
                return "";

            StringBuilder sb = new StringBuilder();

            foreach ( int i in array )
            {
                // Every number is preceded by the delimiter, and the leading delimiter is cut off
                // at the end: [1, 2, 3] with "," builds ",1,2,3" and returns "1,2,3".
                sb.Append( delimeter );
                sb.Append( i );
            }

            // An empty array leaves the builder no longer than the delimiter, which gives "".
            return sb.Length <= delimeter.Length ? "" : 
                sb.ToString( delimeter.Length, sb.Length - delimeter.Length );
        }

		/// <summary>
		/// Each element goes through details.o2s, so null and DBNull elements become "" and the
		/// rest use ToString.
		/// </summary>
		public static string[] enumerable2strings( IEnumerable data_ )
		{
			return ( string[] ) algorithms.map( data_, details.o2s, typeof( string ) );
		}

		/// <summary>
		/// Only parameters already in the collection are changed, so this must run after they are
		/// added; every parameter becomes nullable and each Decimal one gets precision 19 and scale
		/// 4.
		/// </summary>
		public static void patch_sql_command_params( SqlCommand cmd )
		{
			foreach( SqlParameter prm in cmd.Parameters )
			{
				prm.IsNullable = true;
				if( prm.SqlDbType == SqlDbType.Decimal )
				{
					prm.Precision = 19;
					prm.Scale = 4;
				}
			}
		}

        /// <summary>
        /// The same list is returned for chaining; null, DBNull and INullable nulls are not added.
        /// </summary>
        public static IList add_notnull( IList list, object value )
		{
			if( !is_null( value ) )
				list.Add( value );
			return list;
		}
		/// <summary>
		/// The typed variant applies the same is_null test to the value passed as object.
		/// </summary>
		public static IList< T > add_notnull< T >( IList< T > list, T value )
		{
			if( !is_null( value ) )
				list.Add( value );
			return list;
		}
		/// <summary>
		/// Whitespace-only text counts as empty, so "  " returns default_value.
		/// </summary>
		public static string if_empty( string value, string default_value )
		{
			return is_empty( value ) ? default_value : value;
		}
		public static object if_null( object nullable, object default_value )
		{
            return is_null(nullable) ? default_value : nullable;
        }

        /// <summary>
        /// A nullable_int is unwrapped with as_int; any other non-null value must be a boxed int,
        /// since a boxed long or short makes the unboxing cast throw.
        /// </summary>
        public static int if_null(object nullable, int default_value)
        {
            return is_null(nullable) ? default_value :
                nullable is nullable_int ? ( ( nullable_int )nullable ).as_int() : ( int )nullable;
        }
        /// <summary>
        /// The bool and string overloads cast directly, so a non-null value of another type throws
        /// InvalidCastException.
        /// </summary>
        public static bool if_null(object nullable, bool default_value)
        {
            return is_null(nullable) ? default_value :(bool)nullable;
        }
        public static string if_null(object nullable, string default_value)
        {
            return is_null(nullable) ? default_value : (string)nullable;
        }

        /// <summary>
        /// Null, DBNull and INullable nulls give ""; other values use ToString.
        /// </summary>
        public static string if_null_empty( object nullable )
        {
            return is_null( nullable ) ? "" : nullable.ToString();
        }

        public static bool is_eol_char( char cc )
        {
            // Only '\n' and '\r' count as line-break characters.
            return -1 != "\n\r".IndexOf( cc );
        }

        /// <summary>
        /// Null input returns null.
        /// </summary>
        public static string replace_eols_chars( string str, string new_eol )
        {
            if ( str == null )
                return null;

            char[] chars = str.ToCharArray();

            StringBuilder sb = new StringBuilder( chars.Length );

            for ( int i = 0; i < chars.Length; ++i )
            {
                if ( is_eol_char( chars[ i ] ) )
                {
                    // A CR LF or LF CR pair is one break and is replaced once, while two equal
                    // characters such as "\n\n" are two breaks; "a\r\nb\n\nc" with "<br>" gives
                    // "a<br>b<br><br>c".
                    if ( i + 1 < chars.Length && is_eol_char( chars[ i + 1 ] ) && chars[ i + 1 ] != chars[ i ] )
                    {
                        ++i;
                    }

                    sb.Append( new_eol );
                }
                else
                {
                    sb.Append( chars[ i ] );
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Blank text and text int.Parse rejects, including overflow, give nullable_int.Null.
        /// </summary>
        public static nullable_int string2nullable_int( string value )
        {
            if ( string.IsNullOrEmpty( value ) )
                return nullable_int.Null;

            try
            {
                return int.Parse( value );
            }
            catch
            {
                return nullable_int.Null;
            }
        }

		/// <summary>
		/// Same rules as string2nullable_int, but the result is the framework int? type.
		/// </summary>
		public static int? string2inullable_int( string value )
		{
			if( string.IsNullOrEmpty( value ) )
				return null;

			try
			{
				return int.Parse( value );
			}
			catch
			{
				return null;
			}
		}

        /// <summary>
        /// str2sqldate already turns parse failures into SqlDateTime.Null, so bad text gives null
        /// just as blank text does; parsing uses SqlDateTime.Parse, not the localized path.
        /// </summary>
        public static nullable_datetime string2nullable_datetime( string value )
        {
            if ( string.IsNullOrEmpty( value ) )
                return nullable_datetime.Null;

            try
            {
                return str2sqldate( value );
            }
            catch
            {
                return nullable_datetime.Null;
            }
        }

        /// <summary>
        /// Parsed through str2sqldecimal, so a comma decimal mark is accepted and bad text gives
        /// null.
        /// </summary>
        public static nullable_decimal string2nullable_decimal( string value )
        {
            if ( string.IsNullOrEmpty( value ) )
                return nullable_decimal.Null;

            try
            {
                return str2sqldecimal( value );
            }
            catch
            {
                return nullable_decimal.Null;
            }
        }

        /// <summary>
        /// Matches exact types only, so types absent from the two lists below, such as uint or
        /// int?, are not numeric.
        /// </summary>
        public static bool is_numeric_type( Type t )
        {
            return is_integer_type(t ) || is_fractional_type( t );
        }
        public static bool is_integer_type( Type t )
        {
            return
                t == typeof( byte ) ||
                t == typeof( SqlByte ) ||
                t == typeof( short ) ||
                t == typeof( SqlInt16 ) ||
                t == typeof( int ) ||
                t == typeof( SqlInt32 ) ||
                t == typeof( nullable_int ) ||
                t == typeof( long ) ||
                t == typeof( SqlInt64 );
        }

        public static bool is_fractional_type( Type t )
        {
            return
                t == typeof( float ) ||
                t == typeof( SqlSingle ) ||
                t == typeof( double ) ||
                t == typeof( SqlDouble ) ||
                t == typeof( decimal ) ||
                t == typeof( SqlMoney ) ||
                t == typeof( SqlDecimal ) ||
                t == typeof( nullable_decimal );
        }

        /// <summary>
        /// Only DateTime, SqlDateTime and nullable_datetime count; DateTimeOffset and DateTime? do
        /// not.
        /// </summary>
        public static bool is_date_type( Type t )
        {
            return
                t == typeof( DateTime ) ||
                t == typeof( SqlDateTime ) ||
                t == typeof( nullable_datetime );
        }

        public static string lexical_cast( string tag, object value )
        {
            return value.ToString();
        }

        public static nullable_int bool2nullable_int( bool value )
        {
            // true maps to 1 and false to 0, matching nullable_int2bool.
            return value ? (nullable_int)1 : (nullable_int)0;
        }

        public static bool nullable_int2bool( nullable_int value )
        {
            // Only a non-null value exactly equal to 1 is true; null, 0 and 2 all give false.
            return !( value.IsNull || value.value != 1 );
        }

        /// <summary>
        /// A one-letter prefix tags the type: 42 gives "i42" and "ab" gives "sab"; any other type
        /// throws NotSupportedException.
        /// </summary>
        public static string variant_encode( object v )
        {
            if ( v is int )
                return "i" + v;

            if ( v is string )
                return "s" + v;

            throw new NotSupportedException();
        }

        public static object variant_decode( string s )
        {
            // The first character picks the type, so an empty string fails here; 'a' is read as a
            // DateTime parsed with the current culture, and an unknown prefix throws
            // NotSupportedException.
            switch ( s[ 0 ] )
            {
                case 'i':
                    return Int32.Parse( s.Substring( 1 ) );
                case 's':
                    return s.Substring( 1 );
                case 'a':
                    return DateTime.Parse( s.Substring( 1 ) );
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Adds only the hours and minutes of time to date, dropping seconds; date's own time of
        /// day is kept, so a date at midnight plus 14:35:20 gives 14:35 on that day. If either is
        /// null, date comes back unchanged.
        /// </summary>
        public static nullable_datetime date_plus_hmtime( nullable_datetime date, nullable_datetime time )
        {
            if( date.IsNull || time.IsNull)
                return date;

            DateTime t = time.as_datetime();
            DateTime d = date.as_datetime();

            return new nullable_datetime( d.AddHours( t.Hour ).AddMinutes( t.Minute ) );
        }

        /// <summary>
        /// Same as date_plus_hmtime, but the seconds and milliseconds of time are added too.
        /// </summary>
        public static nullable_datetime date_plus_time(nullable_datetime date, nullable_datetime time)
        {
            if (date.IsNull || time.IsNull)
                return date;

            DateTime t = time.as_datetime();
            DateTime d = date.as_datetime();

            return new nullable_datetime(d.AddHours(t.Hour).AddMinutes(t.Minute).AddSeconds(t.Second).AddMilliseconds(t.Millisecond));
        }

        /// <summary>
        /// The same rule for framework DateTime? values, through the IsNull and as_datetime
        /// extensions.
        /// </summary>
        public static DateTime? date_plus_time(DateTime? date, DateTime? time)
        {
            if (date.IsNull() || time.IsNull())
                return date;

            DateTime t = time.as_datetime();
            DateTime d = date.as_datetime();

            return d.AddHours(t.Hour).AddMinutes(t.Minute).AddSeconds(t.Second).AddMilliseconds(t.Millisecond);
        }
        
        public static decimal fulfill_decimal( decimal value, decimal_field_info info )
        {
            throw new System.NotImplementedException( "need some change decimal_field_info" );
        }

        public static decimal fulfill_decimal( decimal value, int precision, int scale, string name )
        {
            // The value is rounded to the given scale. The range check then uses the given
            // precision and scale.
            decimal result = math.Round( value, scale );

            assert_sql_decimal( result, precision, scale, name );

            return result;
        }

        /// <summary>
        /// Builds the largest magnitude a DECIMAL(precision, scale) column holds and throws
        /// invalid_value_exeption outside it. With precision 5 and scale 2, denominator is 100 and
        /// range is 1000 - (1 - 99/100) = 999.99, so values from -999.99 to 999.99 pass.
        /// </summary>
        public static void assert_sql_decimal( decimal value, int precision, int scale, string name )
        {
            double denominator = Math.Pow( 10, scale );
            decimal range      = (decimal) ( Math.Pow( 10, precision - scale ) - ( 1 - ( denominator - 1 )  / denominator ) );

            if ( value < -range || value > range )
            {
                // The message is loaded with the field name and both bounds.
                throw new invalid_value_exeption( torrirex.messages.messages.load_message( "16503", name, -range, range ) );
            }
        }

        /// <summary>
        /// Names match case-insensitively; null or a name Enum.Parse rejects gives default_value.
        /// Enum.Parse also accepts numeric text, so "7" parses even when no member has that value.
        /// </summary>
        public static Enum parse_enum(Type type, string status, Enum default_value)
        {
            if (status != null)
            {
                try
                {
                    return (Enum)Enum.Parse(type, status, true);
                }
                catch
                {
                }
            }

            return default_value;
        }

        /// <summary>
        /// Same rules; if T is not an enum type the parse throws and default_value is returned.
        /// </summary>
        public static T parse_enum<T>(string value, T default_value)
        {
            if (value != null)
            {
                try
                {
                    return (T)Enum.Parse(typeof(T), value, true);
                }
                catch
                {
                }
            }

            return default_value;
        }

        /// <summary>
        /// Keys are compared case-insensitively and blank keys are dropped; the exclude_keys array
        /// passed in is lowercased in place.
        /// </summary>
        public static NameValueCollection weedout_nv_collection(NameValueCollection nvc, string[] exclude_keys)
        {
            if (exclude_keys == null)
                exclude_keys = new string[0];

            for (int i = 0; i < exclude_keys.Length; i++)
                exclude_keys[i] = exclude_keys[i].ToLower();

            NameValueCollection res = new NameValueCollection();

            foreach (string key in nvc.AllKeys)
            {
                // nvc[key] joins all values of a repeated key with commas, so each kept key
                // appears once in the result holding that joined text.
                if (!is_empty(key) && Array.IndexOf(exclude_keys, key.ToLower()) == -1)
                    res.Add(key, nvc[key]);
            }

            return res;
        }

        /// <summary>
        /// bool.Parse accepts only "true" or "false" in any case, with surrounding whitespace; "1",
        /// "yes" or null give default_value.
        /// </summary>
        public static bool string2bool( string arg, bool default_value )
        {
            try
            {
                return bool.Parse( arg );
            }
            catch
            {
                return default_value;
            }
        }

        /// <summary>
        /// Trims through ref; a null reference or an IsNull value is left as it is.
        /// </summary>
        public static void normalize( ref nullable_string s )
        {
            if ( s != (nullable_string)(string) null  && ! s.IsNull)
                s = s.value.Trim();
        }

        public static void normalize(ref string s)
        {
            if (s != null)
                s = s.Trim();
        }

        public static string to_date_time_formatted_string( object value , datetime_string_formats type, string empty_text, string format)
        {
            string pattern = "";

            // Null, DBNull and INullable nulls give empty_text for every format.
            if( is_null( value ) )
            {
                return empty_text;
            }

            // Numeric hour, minute or second counts become a TimeSpan first. For example, 150 with
            // mins2hm gives 2.5 hours, shown as "2h&nbsp;30m".
            if (((type == datetime_string_formats.hours2hm || type == datetime_string_formats.mins2hm || type == datetime_string_formats.secs2hm) && 
                is_numeric_type(value.GetType())) || type == datetime_string_formats.timespan2hm)
            {
                nullable_timespan tspan;

                if (type != datetime_string_formats.timespan2hm)
                {
                    // The number is read back from its text, so any numeric type, the Sql ones
                    // included, works; it counts as hours unless the format says minutes or
                    // seconds.
                    double hours = double.Parse(value.ToString());

                    if (type == datetime_string_formats.mins2hm)
                        hours /= 60;

                    if (type == datetime_string_formats.secs2hm)
                        hours /= 3600;

                    tspan = TimeSpan.FromHours(hours);
                }
                else
                {
                    // For timespan2hm the value itself must be a nullable_timespan.
                    tspan = (nullable_timespan)value;
                }

                // Under 24 hours shows hours and minutes only. From 24 hours on, whole days come
                // first, then the hours left within the day.
                return tspan.IsNull ? empty_text : String.Format(
                    (tspan.as_timespan().TotalHours < 24) ? "{0:0}h&nbsp;{1:00}m" : "{2:0}d&nbsp;{0:0}h&nbsp;{1:00}m",
                    tspan.as_timespan().Hours,
                    tspan.as_timespan().Minutes,
                    tspan.as_timespan().Days);
            }
            else if (datetime_string_formats.hours2hmhn == type)
            {
                // Whole hours are floored from TotalHours, so 26.25 gives "26 hrs 15 min (26.25
                // hrs)".
                TimeSpan tspan = TimeSpan.FromHours(double.Parse(value.ToString()));
                return String.Format("{0:0} hrs {1} min ({2:0.00} hrs)", Math.Floor(tspan.TotalHours), tspan.Minutes, value);
            }

            // A value that is not IFormattable, such as a string, is returned through ToString and
            // the format is ignored; the hm formats with a non-numeric value also reach this
            // point.
            if( ! ( value is IFormattable ) )
            {
                return value.ToString();
            }

            switch( type )
            {
                case datetime_string_formats.time:
                    // Spaces become a quoted "&nbsp;" literal, so the format string prints a
                    // non-breaking space and the date or time stays on one line in HTML.
                    pattern = time_utils.localized_pattern().Replace(" ", "\"&nbsp;\"");
                    break;
                case datetime_string_formats.date:
                    pattern = datetime_utils.get_localized_date_pattern().Replace(" ", "\"&nbsp;\"");
                    break;
                // Every other format type uses the caller's format string.
                default:
                    pattern = format;
                    break;
            }

            // Formats with the context culture.
            return ( (IFormattable)value ).ToString( pattern, localization_common.context_culture );
        }

        /// <summary>
        /// Null or malformed text gives Guid.Empty instead of throwing.
        /// </summary>
        public static Guid string2guid( string value )
        {
            try
            {
                return new Guid( value );
            }
            catch
            {
                return Guid.Empty;
            }
        }


        public static string localized_decimal2string( decimal o )
        {
            // Formats with the context culture, the output counterpart of
            // localized_string2decimal.
            return o.ToString( localization_common.context_culture );
        }

        /// <summary>
        /// True exactly when localized_string2decimal would parse the text; null gives false.
        /// </summary>
        public static bool is_decimal( string value )
        {
            try
            {
                decimal.Parse( get_decimal_string( value ), NumberStyles.Float, localization_common.context_culture );

                return true;
            }
            catch
            {
                return false;
            }
        }

        private static string get_decimal_string( string value )
        {
            // Both ',' and '.' become the culture's decimal mark, so with a "," culture "1.5"
            // becomes "1,5"; null passes through.
            string separator = localization_common.context_culture.NumberFormat.NumberDecimalSeparator;
            return value == null ? value : value.Replace( ",", separator ).Replace( ".", separator );            
		}

        class details
        {
            /// <summary>
            /// Adapter handed to algorithms.map by enumerable2strings.
            /// </summary>
            public static object o2s( object value )
            {
                return values_helper.if_null_empty( value );
            }
        }
        
    }

    /// <summary>
    /// Names one property of one object: assigning p[dest, "A"] = p[src, "B"] copies src.B into
    /// dest.A, converted by converter.to to the type of dest.A. Reading the indexer only records
    /// the pair, and nothing is read until the setter runs.
    /// </summary>
    public class prop
	{
		private object obj_;
		private string pty_name_;

		public prop()
		{
		}

		public prop this[ object obj, string pty_name ]
		{
			get
			{
				return new prop( obj, pty_name );
			}

			set
			{
				// Properties are found with GetProperty by exact, case-sensitive public name; an
				// unknown name yields null and fails at its next use.
				PropertyInfo dest_pty = obj.GetType().GetProperty( pty_name );
				PropertyInfo src_pty = value.obj_.GetType().GetProperty( value.pty_name_ );

				dest_pty.SetValue( obj, converter.to( dest_pty.PropertyType, src_pty.GetValue( value.obj_, null ) ), null );
			}
		}

		private prop( object obj, string pty_name )
		{
			obj_ = obj;
			pty_name_ = pty_name;
		}
	}

	/// <summary>
	/// Each thread sees its own dictionary: the ThreadStatic field starts null on every thread, so
	/// the getter creates it on first access from that thread.
	/// </summary>
	public class thread_storage : thread_request_storage_interface
	{
		[ThreadStatic] private static System.Collections.Specialized.HybridDictionary storage_;              

		public System.Collections.IDictionary storage
		{
			get
			{
				if( storage_ == null )
				{
					storage_ = new System.Collections.Specialized.HybridDictionary();
				}
				return storage_;
			}
		}
	}
}
