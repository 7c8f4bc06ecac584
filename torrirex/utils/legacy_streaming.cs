using System.IO;

namespace torrirex.utils
{
    /// <summary>
    /// Reads the binary values the legacy server kept in the registry: ints are 4 bytes, least
    /// significant first; a bool is one byte; a string is its byte count (an int) and then its Mac OS
    /// Roman bytes; a blob is its byte count and then its bytes.
    /// </summary>
    public static class legacy_streaming
    {
        public static int read_int(Stream s)
        {
            byte[] b = read_bytes(s, 4);
            return b[0] | (b[1] << 8) | (b[2] << 16) | (b[3] << 24);
        }

        public static bool read_bool(Stream s)
        {
            return read_bytes(s, 1)[0] != 0;
        }

        public static string read_string(Stream s)
        {
            return new mac_roman_encoding().GetString(read_blob(s));
        }

        public static byte[] read_blob(Stream s)
        {
            return read_bytes(s, read_int(s));
        }

        /// <summary>
        /// Throws EndOfStreamException when the value ends early.
        /// </summary>
        private static byte[] read_bytes(Stream s, int count)
        {
            byte[] res = new byte[count];
            int done = 0;
            while (done < count)
            {
                int n = s.Read(res, done, count - done);
                if (n <= 0)
                    throw new EndOfStreamException();
                done += n;
            }
            return res;
        }
    }
}
