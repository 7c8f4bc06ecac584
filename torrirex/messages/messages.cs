/*
 * Looks up message format texts by id and fills in their placeholders.
 */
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
            // An unknown id throws KeyNotFoundException; the args fill {0}, {1} and {2} in order.
            return string.Format(texts_[id], args);
        }
    }
}
