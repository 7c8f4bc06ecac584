using System.Collections.Generic;

namespace torrirex.utils.logging.formatters
{
    /// <summary>
    /// A parsed markup block: text, nested blocks and comma marks, in order.
    /// </summary>
    public class message_dom
    {
        public static readonly object comma = new object();

        public message_dom() : this(new List<object>()) { }

        public message_dom(List<object> items)
        {
            this.items = items;
        }

        public List<object> items { get; private set; }
    }
}
