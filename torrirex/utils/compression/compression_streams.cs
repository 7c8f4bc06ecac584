using System;
using System.IO;
using System.Text;

namespace torrirex.utils.compression
{
    /// <summary>
    /// Where the bytes to compress or decompress come from. The source also names the string
    /// destination that suits it, used when a compression is cast to string.
    /// </summary>
    public abstract class compression_source
    {
        public abstract Stream get_stream();
        public abstract string_destination get_default_string_destination();
        public abstract binary_array_destination get_default_binary_array_destination();
    }

    /// <summary>
    /// Where the result goes. The compressing stream leaves the destination's stream open.
    /// </summary>
    public abstract class compression_destination
    {
        public abstract Stream get_stream();
    }

    /// <summary>
    /// The caller's stream, read once; the subclasses keep bytes and give a new stream over them
    /// each time, so one compression can be run into several destinations.
    /// </summary>
    public class binary_stream_source : compression_source
    {
        private readonly Stream stream_;
        private readonly byte[] bytes_;

        public binary_stream_source(Stream s)
        {
            stream_ = s;
        }

        protected binary_stream_source(byte[] bytes)
        {
            bytes_ = bytes;
        }

        public override Stream get_stream()
        {
            return stream_ ?? new MemoryStream(bytes_, false);
        }

        public override string_destination get_default_string_destination()
        {
            return new base_64_string_destination();
        }

        public override binary_array_destination get_default_binary_array_destination()
        {
            return new binary_array_destination();
        }
    }

    public class binary_array_source : binary_stream_source
    {
        public binary_array_source(byte[] a) : base(a) { }
    }

    /// <summary>
    /// Text as UTF-8.
    /// </summary>
    public class string_source : binary_stream_source
    {
        public string_source(string s) : base(Encoding.UTF8.GetBytes(s)) { }

        public override string_destination get_default_string_destination()
        {
            return new string_destination();
        }
    }

    /// <summary>
    /// Text as Windows code page 1252, one byte per character.
    /// </summary>
    public class code_1252_string_source : binary_stream_source
    {
        public code_1252_string_source(string s) : base(Encoding.GetEncoding(1252).GetBytes(s)) { }

        public override string_destination get_default_string_destination()
        {
            return new code_1252_string_destination();
        }
    }

    public class base_64_string_source : binary_stream_source
    {
        public base_64_string_source(string s) : base(Convert.FromBase64String(s)) { }
    }

    /// <summary>
    /// Two hex digits a byte, in either case.
    /// </summary>
    public class hex_string_source : binary_stream_source
    {
        public hex_string_source(string s) : base(from_hex(s)) { }

        private static byte[] from_hex(string s)
        {
            byte[] res = new byte[s.Length / 2];
            for (int i = 0; i < res.Length; ++i)
                res[i] = Convert.ToByte(s.Substring(2 * i, 2), 16);
            return res;
        }

        public override string_destination get_default_string_destination()
        {
            return new hex_string_destination();
        }
    }

    public class binary_stream_destination : compression_destination
    {
        private readonly Stream stream_;

        public binary_stream_destination(Stream s)
        {
            stream_ = s;
        }

        public override Stream get_stream()
        {
            return stream_;
        }
    }

    public class binary_array_destination : compression_destination
    {
        private readonly MemoryStream stream_ = new MemoryStream();

        public override Stream get_stream()
        {
            return stream_;
        }

        public byte[] get_result()
        {
            return stream_.ToArray();
        }
    }

    /// <summary>
    /// The result as UTF-8 text; the subclasses write it in their own form.
    /// </summary>
    public class string_destination : compression_destination
    {
        private readonly MemoryStream stream_ = new MemoryStream();

        public override Stream get_stream()
        {
            return stream_;
        }

        public string get_result()
        {
            return to_string(stream_.ToArray());
        }

        protected virtual string to_string(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }
    }

    public class code_1252_string_destination : string_destination
    {
        protected override string to_string(byte[] bytes)
        {
            return Encoding.GetEncoding(1252).GetString(bytes);
        }
    }

    public class base_64_string_destination : string_destination
    {
        protected override string to_string(byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }
    }

    public class hex_string_destination : string_destination
    {
        protected override string to_string(byte[] bytes)
        {
            var res = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                res.Append(b.ToString("x2"));
            return res.ToString();
        }
    }
}
