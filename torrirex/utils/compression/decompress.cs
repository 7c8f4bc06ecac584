/*
 * Counterpart of compress with the same six entry points. Each method wraps its input in the
 * source adapter named for that form (stream, byte array, string, code_1252 string, base 64
 * string, hex string) and returns a compression_action set to the decompress mode. A caller
 * therefore picks the direction by class and the input form by method.
 */
using System.IO;

namespace torrirex.utils.compression
{
    public static class decompress
    {
        public static compression_action from_binary_stream(Stream source)
        {
            return new compression_action(selected_compression_action.decompress,
                new binary_stream_source(source));
        }
        public static compression_action from_binary_array(byte[] source)
        {
            return new compression_action(selected_compression_action.decompress,
                new binary_array_source(source));
        }
        public static compression_action from_string(string source)
        {
            return new compression_action(selected_compression_action.decompress,
                new string_source(source));
        }
        public static compression_action from_code_1252_string(string source)
        {
            return new compression_action(selected_compression_action.decompress,
                new code_1252_string_source(source));
        }
        public static compression_action from_base_64_string(string source)
        {
            return new compression_action(selected_compression_action.decompress,
                new base_64_string_source(source));
        }
        public static compression_action from_hex_string(string source)
        {
            return new compression_action(selected_compression_action.decompress,
                new hex_string_source(source));
        }

    }
}
