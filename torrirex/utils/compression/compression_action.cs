/*
 * Starts a fluent compression chain: it keeps the action and source from its base and pairs them
 * with gzip or bzip2 in a new compression_method, falling back to gzip when no algorithm is
 * chosen.
 */
namespace torrirex.utils.compression
{
    public class compression_action : compression
    {
        public compression_action(selected_compression_action action, compression_source source) : base(action, source)
        {
        }

        #region fluent methods
        public compression_method using_gzip()
        {
            return new compression_method(action_, source_, new gzip_compression_algorithm());
        }

        public compression_method using_bzip2()
        {
            return new compression_method(action_, source_, new bzip2_compression_algorithm());
        }

        /// <summary>
        /// Returns one static gzip instance shared by every compression_action, unlike the fluent
        /// methods, which create a new algorithm on each call.
        /// </summary>
        protected override compression_algorithm get_algorithm()
        {
            return default_algorithm;
        }

        #endregion fluent methods

        private static readonly compression_algorithm default_algorithm = new gzip_compression_algorithm();
    }
}
