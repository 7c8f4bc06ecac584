/*
 * Holds one web endpoint as a scheme, host text, port and path, converts it to and from URL text,
 * and builds Uri values from it. base_address always uses localhost as the host, whatever
 * host_specifier holds, so a wildcard host still forms a valid Uri. uri and make_relative combine
 * that base with a relative path. The fields are set only in constructors and are readonly.
 */
using System;
using torrirex.appserver.defs;
using torrirex.utils;

namespace torrirex.appserver.cfg.network
{
    [Serializable]
    public sealed class binding : web_binding_configuration
    {
        private readonly string _scheme;
        private readonly string _host_specifier;
        private readonly int _port;
        private readonly string _path;

        public binding(string scheme, string host_specifier, int port, string path)
        {
            _scheme = scheme;
            _host_specifier = host_specifier;
            _port = port;
            _path = path;
        }

        /// <summary>
        /// Takes the path of the combined URI, which LocalPath returns unescaped and with its
        /// leading slash.
        /// </summary>
        public binding(web_binding_configuration other, string rel_uri)
        {
            _scheme = other.scheme;
            _host_specifier = other.host_specifier;
            _port = other.port;
            _path = other.uri(rel_uri).LocalPath;
        }

        /// <summary>
        /// The path comes from base_address, so it keeps a leading slash and escaped characters,
        /// unlike the path Parse produces.
        /// </summary>
        public binding(web_binding_configuration other)
        {
            _scheme = other.scheme;
            _host_specifier = other.host_specifier;
            _port = other.port;
            _path = other.base_address.AbsolutePath;
        }

        /// <summary>
        /// The scheme stays null, so is_empty reports true and ToString returns an empty string.
        /// </summary>
        public binding() //empty
        {
            _port = 0;
        }

        public string scheme
        {
            get
            {
                return _scheme;
            }
        }

        public string host_specifier
        {
            get
            {
                return _host_specifier;
            }
        }

        public int port
        {
            get
            {
                return _port;
            }
        }

        public string path
        {
            get
            {
                return _path;
            }
        }

        public Uri uri(string relative_uri)
        {
            return uri_utility.combine(base_address, relative_uri);
        }

        public Uri base_address
        {
            get
            {
                UriBuilder builder = new UriBuilder
                                         {
                                             Scheme = scheme,
                                             Host = "localhost"
                                         };
                // A port of 0 or less keeps UriBuilder's default, which is the scheme's standard
                // port.
                if (port > 0)
                {
                    builder.Port = port;
                }
                if (!string.IsNullOrEmpty(path))
                {
                    builder.Path = path;
                }
                return builder.Uri;
            }
        }

        public web_binding_configuration make_relative(string relative_uri)
        {
            return new binding(this, relative_uri);
        }

        public bool is_empty()
        {
            return string.IsNullOrEmpty(scheme);
        }

        /// <summary>
        /// "+" and "*" as the host are wildcards. They are swapped for "localhost" so UriBuilder can parse the
        /// text, and both are stored as "+". The leading "/" is cut from the path. An empty string
        /// gives an empty binding, and a null string throws.
        /// </summary>
        public static binding Parse(string s)
        {
            if (s.Length > 0)
            {
                string host_specifier = "";
                if (s.Contains("://+"))
                {
                    s = s.Replace("://+", "://localhost");
                    host_specifier = "+";
                }
                else if (s.Contains("://*"))
                {
                    s = s.Replace("://*", "://localhost");
                    host_specifier = "+";
                }
                try
                {
                    UriBuilder builder = new UriBuilder(s);
                    string path = Uri.UnescapeDataString(builder.Path);
                    if (path.StartsWith("/"))
                    {
                        path = path.Substring(1);
                    }
                    return new binding(builder.Scheme, host_specifier == "" ? builder.Host : host_specifier,
                                       builder.Port, path);
                }
                catch (UriFormatException urie)
                {
                    // The message shows the text after the wildcard swap, with localhost in place
                    // of "+" or "*". The original exception is not attached.
                    throw new UriFormatException(string.Format("{0} on URI={1}", urie.Message, s));
                }
            }
            return new binding();
        }

        public override string ToString()
        {
            if (is_empty())
            {
                return string.Empty;
            }

            string ret = string.Format("{0}://{1}", scheme, host_specifier);
            if (port > 0)
            {
                ret += ":" + port;
            }

            // A path from Parse has no leading slash, so one is added here: "app" becomes "/app".
            // An empty path still ends the text with "/".
            if (path != "")
            {
                if (!path.StartsWith("/"))
                {
                    ret += "/";
                }
                ret += path;
            }
            else
            {
                ret += "/";
            }
            return ret;
        }
    }

}
