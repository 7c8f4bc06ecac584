/*
 * Declares data-layer types, most of them without members, and an ordering item that pairs a
 * column with a direction.
 */
namespace torrirex.utils
{
    /// <summary>
    /// Named by the data layer; no member is used.
    /// </summary>
    public class field_info { }

    public class decimal_field_info : field_info { }

    /// <summary>
    /// Names one column of an ordering and its direction; both properties can be changed later.
    /// </summary>
    public class orderby_item
    {
        public orderby_item(string column, order_direction order)
        {
            this.column = column;
            this.order = order;
        }

        public string column { get; set; }
        public order_direction order { get; set; }
    }

    public interface request_cache_interface { }
}

namespace torrirex.utils.model
{
    /// <summary>
    /// A list of pairs that keeps their order and allows duplicates.
    /// </summary>
    public class key_value_collection : System.Collections.Generic.List<key_value_pair> { }
}
