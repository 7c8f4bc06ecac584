/*
 * Abstract per-operation view of content encoding, reached through one static resolver that init
 * installs. current returns null until init has run, or after init was given null.
 */
namespace torrirex.appserver.defs
{
    public abstract class content_encoding_operation_context
    {
        public delegate content_encoding_operation_context resolver();

        private static resolver _resolver;

        public abstract bool is_sender_accept_encoding { get; }

        public abstract bool is_encoding_allowed { get; set; }

        public static content_encoding_operation_context current
        {
            get { return _resolver?.Invoke(); }
        }

        public static void init(resolver resolver)
        {
            // Each call replaces the previous resolver.
            _resolver = resolver;
        }
    }
}
