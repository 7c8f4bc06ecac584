/*
 * Rewrites the src attributes of an HTML mail body. embed finds every src that starts with ~ and
 * replaces it with a cid: reference to a new content id. It then reads each referenced file
 * through the path mapper and attaches it to the message as an embedded image with that id and a
 * detected MIME type. remap_images instead passes src values that start with a given prefix
 * through a caller-supplied URL mapper, and attaches nothing. html_parser does the matching;
 * image_embedder and cid_reader load the files.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using System;
using System.Collections.Generic;

using torrirex.logging;
using torrirex.config_file;
using torrirex.utils.mimetypes;

namespace torrirex.utils.mail
{
    /// <summary>
    /// wrapper to parse html and embed all images as <MailEmbeddedImages></MailEmbeddedImages>
    /// </summary>
    public class embed_images
    {
        private readonly application_map_path_interface _path_mapper;
        private readonly cid_generator_interface _cid_generator;

        public embed_images(application_map_path_interface path_mapper, cid_generator_interface cid_generator)
        {
            _path_mapper = path_mapper;
            _cid_generator = cid_generator;
        }

        public void embed(MailMessage message)
        {
            // A null or empty body has no images, so the message is left untouched.
            if( message.HtmlBody.IsNullOrEmpty() )
                return;

            var parser = new html_parser(_cid_generator);
            var embedder = new image_embedder();
            var reader = new cid_reader(_path_mapper);
            var parser_result = parser.parse(message.HtmlBody);
            var embedder_results = embedder.embed_images(parser_result, reader);
            // The body is replaced only after every image has been read, so a failed file read
            // leaves the message as it was.
            message.HtmlBody = embedder_results.html_body;
            foreach( var embeddedImage in embedder_results.embedded_images )
                message.EmbeddedImages.Add(embeddedImage);
        }

        /// <summary>
        /// Returns a null or empty body as is. parse_and_map creates no content ids; it only swaps
        /// matching src values.
        /// </summary>
        public string remap_images(string body, string prefix, Func<string, string> url_mapper)
        {
            if (body.IsNullOrEmpty())
                return body;
            var parser = new html_parser(); 
            return parser.parse_and_map(body, prefix, url_mapper).html;
        }
    }

    /// <summary>
    /// MailMessageEmbeddedImages
    /// </summary>
    public class image_embedder_results
    {
        public string html_body;
        public MailEmbeddedImage[] embedded_images;
    }

    /// <summary>
    /// Replace src in images to cids in html and embed MailMessageEmbeddedImages
    /// </summary>
    public class image_embedder
    {
        public image_embedder_results embed_images(html_parser_results parser_result, cid_reader_interface cid_reader)
        {
            return new image_embedder_results()
                {
                    html_body = parser_result.html,
                    embedded_images = parser_result.parts.Select(x =>
                        {
                            // ToArray below runs this for every part at once, so all files are
                            // read before the results are returned. The content id is the
                            // dictionary key set by html_parser.parse.
                            var inner_result = cid_reader.read_cid((application_rooted_path)x.Value);
                            inner_result.cid = x.Key;
                            return inner_result;
                        }).ToArray()
                };
        }
    }

    public class html_parser_results
    {
        public string html;
        public Dictionary<string, string> parts = new Dictionary<string, string>();
    }

    /// <summary>
    /// Process html
    /// Replace src in <img which starts with ~ as src, with cids
    /// </summary>
    public class html_parser
    {
        /// <summary>
        /// application.logger is read once, when html_parser's static fields are initialized, so
        /// the logger passed here is whichever one was set at that moment.
        /// </summary>
        static readonly logging_helper _logger = new logging_helper("embed_images", application.logger);
        /// <summary>
        /// Matches a space, then src, optional spaces around =, and a single- or double-quoted
        /// value. It captures the shortest text up to the next quote of either kind, ignoring case.
        /// </summary>
        public static Regex r = new Regex(@" src\s*=\s*['""](.*?)['""]", RegexOptions.Multiline | RegexOptions.IgnoreCase);
        private readonly cid_generator_interface _cid_generator;

        public html_parser() : this(new guid_cid_generator())
        {
        }

        public html_parser(cid_generator_interface cid_generator)
        {
            _cid_generator = cid_generator;
        }

        public html_parser_results parse(string html)
        {
            var res = new html_parser_results();
            _logger.info("begin embed images");
            res.html = r.Replace(html, delegate(Match match)
            {
                var src = match.Groups[1].Value;
                _logger.info("image found src='{0}'", src);
                // Only paths rooted with ~ are embedded. A repeated path gets a new id each time,
                // so the same file is attached once per occurrence.
                if (src.StartsWith("~"))
                {
                    var cid = _cid_generator.make_cid();
                    res.parts[cid] = src;
                    // The replacement keeps the leading space and always uses double quotes,
                    // whatever the original quoting was.
                    var ret = string.Format(" src=\"cid:{0}\"", cid);
                    _logger.info("generate cid and return found src='{0}'", ret);
                    return ret;
                }
                _logger.info("return original");
                // Group 0 is the whole match, so other images are kept unchanged, character for
                // character.
                return match.Groups[0].Value;
            });
            return res;
        }

        public html_parser_results parse_and_map(string html, string prefix, Func<string, string> url_mapper)
        {
            return new html_parser_results() 
            {
                html = r.Replace(html, delegate(Match match)
                {
                    var src = match.Groups[1].Value;
                    if (src.StartsWith(prefix))
                    {
                        return string.Format(" src=\"{0}\"", url_mapper(src));
                    }
                    return match.Groups[0].Value;
                })
            };
        }
    }

    /// <summary>
    /// cid generator
    /// </summary>
    public class guid_cid_generator : cid_generator_interface
    {
        public string make_cid()
        {
            // Removing the hyphens from a GUID's default text form leaves 32 hex digits.
            return Guid.NewGuid().ToString().Replace("-", "");
        }
    }

    /// <summary>
    /// Open files and construct MailMessageEmbeddedImage
    /// </summary>
    class cid_reader : cid_reader_interface
    {
        private readonly application_map_path_interface _path_mapper;

        public cid_reader(application_map_path_interface path_mapper)
        {
            _path_mapper = path_mapper;
        }

        public MailEmbeddedImage read_cid(application_rooted_path path)
        {
            var res = new MailEmbeddedImage();
            var mapped_path = _path_mapper.map_path(path);
            // Throws if the mapped file cannot be read, and the whole embed call then fails.
            res.data = File.ReadAllBytes(mapped_path);
            // The type comes from the file's name, or else from its first bytes.
            res.type = (mime_types.get_mime_type(mapped_path, res.data.to_sbyte_array()) ?? mime_types.default_mime_type).name;
            return res;
        }
    }
}
