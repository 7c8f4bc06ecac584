/*
 * Entry points for compressing data. Each method wraps its input in the source adapter named after
 * that input form (stream, byte array, string, code_1252 string, base 64 string, hex string). It
 * then returns a compression_action set to the compress mode. Only the mode and the adapter are
 * chosen here; how the data is read depends on the adapter. The decompress class mirrors these six
 * methods one for one.
 */
using System.IO;

namespace torrirex.utils.compression
{
    public static class compress
    {
        public static compression_action from_binary_stream(Stream source)
        {
            return new compression_action(selected_compression_action.compress,
                new binary_stream_source(source));
        }
        public static compression_action from_binary_array(byte[] source)
        {
            return new compression_action(selected_compression_action.compress,
                new binary_array_source(source));
        }
        public static compression_action from_string(string source)
        {
            return new compression_action(selected_compression_action.compress,
                new string_source(source));
        }
        public static compression_action from_code_1252_string(string source)
        {
            return new compression_action(selected_compression_action.compress,
                new code_1252_string_source(source));
        }
        public static compression_action from_base_64_string(string source)
        {
            return new compression_action(selected_compression_action.compress,
                new base_64_string_source(source));
        }
        public static compression_action from_hex_string(string source)
        {
            return new compression_action(selected_compression_action.compress,
                new hex_string_source(source));
        }

    }
}
