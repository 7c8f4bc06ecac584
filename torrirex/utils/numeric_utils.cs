/*
 * Parses and formats nullable_decimal with the context culture: empty text maps to Null and Null
 * maps to an empty string, while unparseable text makes decimal.Parse throw FormatException.
 */
namespace torrirex.utils
{
	public class numeric_utils
	{
		public static nullable_decimal get_localized_decimal(string value)
		{
			if (values_helper.is_empty(value))
                return nullable_decimal.Null;
            return new nullable_decimal(decimal.Parse(value, localization_common.context_culture));
		}
		public static string get_localized_string(nullable_decimal value)
		{
            if (!value.IsNull)
                return value.as_decimal().ToString(localization_common.context_culture);
            return ""; 
		}
	}
}
