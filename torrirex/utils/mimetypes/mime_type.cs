/*
 * Describes file types by their extensions and by magic byte sequences at fixed offsets, and loads
 * these descriptions from an XML document. mime_types_reader turns hex attributes into magic
 * objects and passes them to mime_type. A caller can read min_length to learn how many leading
 * bytes to fetch, then call matches, which succeeds when any one magic fits. Bytes are kept as
 * sbyte, so hex values above 7F are stored and compared as negative numbers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace torrirex.utils.mimetypes
{
    /// <summary>
    /// A MIME type with its file extensions and the magic byte sequences that mark its content.
    /// </summary>
    public class mime_type
    {
        /// <summary>
        /// Bytes expected at an offset from the start of the data.
        /// </summary>
        public class magic
        {
            public magic(int offset, sbyte[] bytes)
            {
                this.offset = offset;
                this.bytes = bytes;
            }

            public readonly int offset;
            public readonly sbyte[] bytes;

            public bool matches(sbyte[] data)
            {
                // Data too short to hold the whole sequence cannot match, and returning here keeps
                // the loop below in bounds: offset 4 with 3 bytes needs at least 7.
                if (data.Length < offset + bytes.Length)
                    return false;
                for (int i = 0; i < bytes.Length; ++i)
                    if (data[offset + i] != bytes[i])
                        return false;
                return true;
            }
        }

        private readonly magic[] _magics;

        public mime_type(string name) : this(name, new string[0], new magic[0]) { }

        public mime_type(string name, string[] extensions, magic[] magics)
        {
            this.name = name;
            this.extensions = extensions;
            _magics = magics;
        }

        public string name { get; private set; }
        public string[] extensions { get; private set; }

        /// <summary>
        /// How many bytes of data the longest magic sequence needs.
        /// </summary>
        public int min_length
        {
            // Magics at (0, 4 bytes) and (8, 2 bytes) give max(4, 10) = 10, and a type with no
            // magics needs 0.
            get { return _magics.Length == 0 ? 0 : _magics.Max(m => m.offset + m.bytes.Length); }
        }

        public bool has_magic()
        {
            return _magics.Length > 0;
        }

        public bool matches(sbyte[] data)
        {
            // With no magics Any returns false, so such a type never matches by content, and
            // has_magic lets callers tell that case apart.
            return _magics.Any(m => m.matches(data));
        }
    }

    /// <summary>
    /// Reads &lt;mime-type name="..." extensions="ext1 ext2"&gt; elements, each with
    /// &lt;magic offset="n" hex="..."/&gt; children.
    /// </summary>
    public class mime_types_reader
    {
        public mime_type[] read(XmlDocument doc)
        {
            var result = new List<mime_type>();
            foreach (XmlElement e in doc.SelectNodes("/mime-types/mime-type"))
            {
                var magics = new List<mime_type.magic>();
                foreach (XmlElement m in e.SelectNodes("magic"))
                {
                    string hex = m.GetAttribute("hex");
                    // Two hex digits make one byte; a trailing odd digit is dropped by the integer
                    // division.
                    var bytes = new sbyte[hex.Length / 2];
                    for (int i = 0; i < bytes.Length; ++i)
                        bytes[i] = (sbyte)byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber);
                    int offset;
                    // A missing or non-numeric offset leaves offset at 0, so the magic is checked
                    // from the start of the data.
                    int.TryParse(m.GetAttribute("offset"), out offset);
                    magics.Add(new mime_type.magic(offset, bytes));
                }
                result.Add(new mime_type(e.GetAttribute("name"),
                    e.GetAttribute("extensions").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), magics.ToArray()));
            }
            return result.ToArray();
        }
    }
}
