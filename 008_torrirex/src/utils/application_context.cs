using System;
using System.Globalization;
using System.Threading;

namespace torrirex.utils
{
    public static class current_datetime
    {
        public static DateTime now
        {
            get { return DateTime.Now; }
        }
    }

    /// <summary>
    /// The running application's context: its culture is the current thread's.
    /// </summary>
    public class application_context
    {
        private static readonly application_context current_ = new application_context();

        public static application_context current
        {
            get { return current_; }
        }

        public CultureInfo context_culture
        {
            get { return Thread.CurrentThread.CurrentCulture; }
        }
    }

    /// <summary>
    /// Named by the data layer; no member is used.
    /// </summary>
    public class field_info { }

    public class decimal_field_info : field_info { }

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
    public class key_value_collection : System.Collections.Generic.List<key_value_pair> { }
}

namespace torrirex.messages
{
    /// <summary>
    /// The messages the libraries report, by id.
    /// </summary>
    public static class messages
    {
        private static readonly System.Collections.Generic.Dictionary<string, string> texts_ =
            new System.Collections.Generic.Dictionary<string, string>
            {
                { "16503", "The value of '{0}' must be between {1} and {2}." },
            };

        public static string load_message(string id, params object[] args)
        {
            return string.Format(texts_[id], args);
        }
    }
}
