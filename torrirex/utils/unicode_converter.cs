/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace torrirex.utils
{
    public class unicode_converter
    {
        public unicode_converter()
        {
        }
    }
}
