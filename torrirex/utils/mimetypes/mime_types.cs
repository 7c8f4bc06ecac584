/*
 * Registry of MIME types, loaded once from the embedded mime-types.xml resource when the class is
 * first used. Types are indexed three ways: by name, by file extension, and in a list of types
 * that have magic byte sequences. The get_mime_type overloads look up a type by extension from a
 * path, file name or URL, by the file's leading bytes, or by both, trying the extension first. If
 * the resource is missing the registry stays empty and every lookup finds nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace torrirex.utils.mimetypes
{
    public static class mime_types
    {
        #region logger

        public static torrirex.logging.logging_helper _logger =
        new torrirex.logging.logging_helper("mime_types", torrirex.logging.application.logger);

        #endregion

        // -------------------------------------------------------------------------------
        // CONSTANTS
        // -------------------------------------------------------------------------------

        // mime type names

        /// <remarks>
        /// <link>http://tools.ietf.org/html/rfc2046#section-4.5.1</link>
        /// </remarks>
        public static readonly mime_type default_mime_type = new mime_type("application/octet-stream");

        private static readonly List<mime_type> _registered_mime_types = new List<mime_type>();
        private static readonly Dictionary<string, mime_type> _registered_mime_types_by_name = new Dictionary<string, mime_type>();
      
        private static readonly IDictionary<string, IList<mime_type>> _registered_mime_types_by_extension = new Dictionary<string, IList<mime_type>>();
      
        private static readonly IList<mime_type> _mime_types_with_magic_sequence = new List<mime_type>();
        
        private static int _magic_data_minimum_length;

        private static bool _readed = false;
        private static object read_lock = new object();
        /// <summary>
        /// The static constructor runs once per app domain, so the types are loaded before any
        /// lookup can run.
        /// </summary>
        static mime_types()
        {
            read();
        }

        private static void read()
        {
            if (!_readed)
            {
                lock (read_lock)
                {
                    if (!_readed)
                    {
                        var reader = new mime_types_reader();
                        using (var stream = typeof (mime_types).Assembly.GetManifestResourceStream("torrirex.utils.mimetypes.mime-types.xml"))
                        {
                            if (stream != null)
                            {
                                var doc = new XmlDocument();
                                // With a null XmlResolver, external DTDs and entities named in the
                                // resource are not fetched while it loads.
                                doc.XmlResolver = null;
                                doc.Load(stream);
                                var types = reader.read(doc);
                                _logger.info("{0} mappings readed ", types.Length);
                                add(types);
                            }
                        }

                        // Set even when the resource is missing, so no later read tries to load
                        // again.
                        _readed = true;
                    }
                }
            }
        }
        public static mime_type get_mime_type(Uri url)
        {
            return get_mime_type(url.AbsolutePath);
        }

        public static mime_type get_mime_type(string name)
        {
            var mimetypes = get_mime_types(name);
            if (mimetypes == null || mimetypes.Count < 1)
            {
                _logger.info("not found mime type for {0}, total registered mimes: {1}, mime types loaded: {2}",
                             name,
                             _registered_mime_types_by_extension.Count, _readed);
                // Gives null rather than default_mime_type when nothing matches.
                return null;
            }
            return mimetypes[0];
        }

        public static mime_type get_mime_type(sbyte[] data)
        {
            if (data == null || data.Length < 1)
                return null;
            
            // Returns the first magic-bearing type, in load order, whose matches accepts the data,
            // or null if none does.
            return _mime_types_with_magic_sequence.FirstOrDefault(mime_type => mime_type.matches(data));
        }
        public static mime_type get_mime_type(string filename, sbyte[] data)
        {
            IList<mime_type> mimetypes = get_mime_types(filename);
            if (mimetypes == null || mimetypes.Count < 1)
                return get_mime_type(data);
            if (mimetypes.Count > 1)
                return mimetypes[0];
            return mimetypes[0];
        }

        public static mime_type for_name(string mimetype_name)
        {
            // A name that isn't registered throws KeyNotFoundException rather than returning null.
            return _registered_mime_types_by_name[mimetype_name];
        }

        // -------------------------------------------------------------------------------
        // ADD
        // -------------------------------------------------------------------------------

        private static void add(mime_type[] mimetypes)
        {
            if (mimetypes == null)
                return;
            for (int i = 0; i < mimetypes.Length; i++)
            {
                add(mimetypes[i]);
            }
        }

        private static void add(mime_type type)
        {
            // Dictionary.Add throws on a duplicate name; since this runs in the static
            // constructor, a duplicate name in the resource makes the class unusable.
            _registered_mime_types_by_name.Add(type.name, type);
            _registered_mime_types.Add(type);

            _magic_data_minimum_length = Math.Max(_magic_data_minimum_length, type.min_length);

            var exts = type.extensions;
            if (exts != null)
                foreach (var ext in exts)
                {
                    // Each extension maps to a one-item list holding the latest type registered
                    // for it, so when two types list "xml" the one loaded later wins.
                    var list = new List<mime_type>{type};
                    if (!_registered_mime_types_by_extension.ContainsKey(ext))
                        _registered_mime_types_by_extension.Add(ext,
                                                                list);
                    else
                        _registered_mime_types_by_extension[ext] = list;
                }

            
            if (type.has_magic())
                _mime_types_with_magic_sequence.Add(type);
        }

        // -------------------------------------------------------------------------------
        // GET
        // -------------------------------------------------------------------------------
        private static IList<mime_type> get_mime_types(string name)
        {
            IList<mime_type> list = new List<mime_type>();

            // Extensions are stored and looked up without the dot and in lower case: "report.PDF"
            // gives "pdf". A name without an extension gives "".
            string ext = Path.GetExtension(name).TrimStart('.').ToLower();

            if (_registered_mime_types_by_extension.ContainsKey(ext))
            {
                // This is the list stored in the registry itself, not a copy.
                list = _registered_mime_types_by_extension[ext];
            }
// ReSharper disable RedundantJumpStatement
            return list;
// ReSharper restore RedundantJumpStatement
        }
    }
}
