/*
 * Adds an extension telling whether a nullable_datetime holds a value earlier than
 * current_datetime.now.
 */
namespace torrirex.utils
{
    public static class nullable_datetime_extensions
    {
        public static bool has_passed( this nullable_datetime datetime )
        {
            // A null value never counts as passed, and neither does a value equal to the current
            // time, since the test is strictly less-than.
            return ! datetime.IsNull && datetime.as_datetime() < current_datetime.now;
        }
    }
}
