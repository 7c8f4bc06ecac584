/*
 * Extension method that formats a DateTime as a localized short date by delegating to
 * datetime_utils.get_localized_string.
 */
using System;

namespace torrirex.utils
{
    public static class datetime_utils_extensions
    {
        public static string to_localized_short_date(this DateTime value)
        {
            return datetime_utils.get_localized_string(value);
        }
    }
}
