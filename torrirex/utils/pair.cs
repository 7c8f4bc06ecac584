/*
 * Holds two untyped values, and either can be replaced after construction.
 */
namespace torrirex.utils
{
    public class pair
    {
        public pair(object first, object second)
        {
            this.first = first;
            this.second = second;
        }

        public object first { get; set; }
        public object second { get; set; }
    }
}
