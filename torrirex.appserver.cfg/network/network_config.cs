/*
 * Holds the network settings of one server instance, fills them with defaults when built, and
 * moves them to and from a storage key through load() and save(). The main constructor derives a
 * path from the instance name or product line, then builds an HTTP binding on the "+" wildcard
 * host and a public root on the machine name, both on the default port. load() overwrites only the
 * values it finds, so defaults stay for keys that are absent. save() writes all four values and
 * then hands the public root to the storage for a deployment shortcut. The validator class reads a
 * network_config and throws on the first bad port, scheme or host it meets.
 */
using System;
using torrirex.appserver.defs;
using torrirex.utils;

namespace torrirex.appserver.cfg.network {

    [Serializable]
    public sealed class network_config : network_settings {
        public string instance_name {
            // Read through the storage on each call rather than kept in a field.
            get { return _storage.instance_name; }
        }

        public Uri http_public_root { get; set; }
        public Uri https_public_root { get; set; }
        public web_binding_configuration http_binding { get; set; }
        public int tcp_orb_port { get; set; }

        /// <summary>
        /// A new array is built on each call, so changing the result does not change what later
        /// calls, such as validate_scheme, see.
        /// </summary>
        public string[] possible_binding_schemes {
            get { return new[] { "http", "https" }; }
        }

        private readonly cfg_storage _storage;

        public network_config()
            : this("") {
        }

        public network_config(string instance_name)
            : this(new cfg_storage(instance_name)) {
        }

        public network_config(cfg_storage storage) {
            _storage = storage;

            // Example: an empty instance name with product line "sales" gives path "sales"; an
            // empty product line as well gives "workgroups".
            var pl = storage.system_id.product_line;
            // Path precedence: the instance name, then the product line, then "workgroups".
            var path = string.IsNullOrEmpty(instance_name) ? (string.IsNullOrEmpty(pl) ? "workgroups" : pl) : instance_name;

            tcp_orb_port = 7000;

            http_binding = new binding("http", "+", default_port, path);
            // The public root uses the machine name from net_utils, not the wildcard;
            // https_public_root stays null until load() or a caller sets it.
            http_public_root = make_http_public_root("http", default_port, path);
        }

        /// <summary>
        /// Copy constructor. A null http_binding or http_public_root throws.
        /// </summary>
        public network_config(network_config r) {
            _storage = r._storage;
            tcp_orb_port = r.tcp_orb_port;
            // The copy takes its path from base_address.AbsolutePath, so it keeps a leading slash
            // that a parsed binding drops; ToString() prints both forms the same way.
            http_binding = new binding(r.http_binding);
            http_public_root = new Uri(r.http_public_root.ToString());
            // Shared by reference rather than rebuilt; a Uri cannot be changed after it is built,
            // so sharing it has the same effect as copying.
            https_public_root = r.https_public_root;
        }

        private static Uri make_http_public_root(string scheme, int port, string path) {
            string host_name = net_utils.default_machine_name();
            UriBuilder ub = new UriBuilder {
                Scheme = scheme,
                Host = host_name,
                Port = port,
                Path = path,
            };
            // Port 80 for http or 443 for https leaves the result with IsDefaultPort true, which
            // makes the validator skip its port range check.
            return new Uri(ub.ToString());
        }

        public Uri make_http_public_root(Int32? port) {
            web_binding_configuration be = http_binding;
            // A null port falls back to the binding's own port, so the root is rebuilt from the
            // current binding with the machine name in place of the binding host; a null
            // http_binding throws here.
            return make_http_public_root(be.scheme, port ?? be.port, be.path);
        }

        /// <summary>
        /// Returns true if at least one value was read. A missing key changes nothing. A public
        /// root that is not a valid URI is ignored and the current value kept. "TCP ORB Port" must
        /// be stored as an int, or the cast throws.
        /// </summary>
        public bool load() {
            bool loaded = false;
            // When open() gives null, nothing is read and false is returned, leaving every
            // constructor default in place.
            using (var key = _storage.root_key.open()) {
                if (key != null) {
                    object o;
                    o = key.GetValue("TCP ORB Port");
                    if (o != null) {
                        tcp_orb_port = (int)o;
                        loaded = true;
                    }
                    o = key.GetValue("HTTP Public Root");
                    if (o != null) {
                        try {
                            // A stored value that is not a string fails the cast, and the bare
                            // catch swallows that as well.
                            http_public_root = new Uri((string)o);
                            loaded = true;
                        }
                        catch {}
                    }
                    // "as string" turns a value that is not a string into null, so it is skipped
                    // like an empty one.
                    string https_public_root_str = key.GetValue("HTTPS Public Root") as string;
                    if (!string.IsNullOrEmpty(https_public_root_str)) {
                        try {
                            https_public_root = new Uri(https_public_root_str);
                            loaded = true;
                        } catch {
                        }
                    }
                    // Unlike the public roots, binding text that Parse cannot read throws
                    // UriFormatException out of load(), since no catch covers it.
                    string binding_text = (string)(key.GetValue("HTTP Binding", string.Empty));
                    if (!string.IsNullOrEmpty(binding_text)) {
                        http_binding = binding.Parse(binding_text);
                        loaded = true;
                    }
                }
            }
            return loaded;
        }

        public void save() {
            using (var key = _storage.root_key.create()) {
                // Written as an int, the type load() casts it back to.
                key.SetValue("TCP ORB Port", tcp_orb_port);
                // Null values are stored as empty strings. load() skips an empty HTTPS root, but
                // an empty HTTP root makes new Uri throw, which the catch swallows.
                key.SetValue("HTTP Public Root", http_public_root == null ? string.Empty : http_public_root.ToString());
                key.SetValue("HTTP Binding", http_binding == null ? string.Empty : http_binding.ToString());
                key.SetValue("HTTPS Public Root", https_public_root == null ? string.Empty : https_public_root.ToString());
            }
            // Called after the key is closed, with whatever root is current, null included.
            _storage.create_deployment_url_shortcut(http_public_root);
        }

        /// <summary>
        /// Only checks that the values exist. It does not check that they are valid.
        /// </summary>
        public bool has_full_network_settings() {
            using (var key = _storage.root_key.open()) {
                // The && chain stops at the first missing value, so no later value is read once
                // one is absent.
                return key != null && key.GetValue("HTTP Public Root") != null && key.GetValue("HTTP Binding") != null &&
                       key.GetValue("TCP ORB Port") != null;
            }
        }

        // On Windows XP the port should be 8080.
        private int default_port {
            get {
                return is_windows_xp ? 8080 : 80;
            }
        }

        private bool is_windows_xp {
            get {
                string pa = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
                string paw = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432");
                OperatingSystem os = Environment.OSVersion;
                // Any platform other than NT, or NT with a major version other than 5, returns
                // false. Example: 5.2 with PROCESSOR_ARCHITECTURE "x86" and no
                // PROCESSOR_ARCHITEW6432 returns false.
                if (os.Platform == PlatformID.Win32NT) {
                    if (os.Version.Major == 5) {
                        // Version 5.1, or version 5.2 on AMD64, either native or as a 32-bit
                        // process under WOW64.
                        if ((os.Version.Minor == 1) ||
                            ((os.Version.Minor == 2) && ((pa != null && pa.ToUpper() == "AMD64") || (paw != null && paw.ToUpper() == "AMD64")))) {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
    }

    /// <summary>
    /// Keeps a reference to the settings, so it checks their values at the time validate_throw
    /// runs. A null binding or public root is skipped entirely.
    /// </summary>
    public sealed class validator {
        private readonly network_config _settings;

        public validator(network_config settings) { _settings = settings;}

        public void validate_throw() {
            if (_settings.http_binding != null) {
                // A port of 0, as in an empty binding, passes. Text parsed with no port carries
                // the scheme default from UriBuilder, for example 80 for http.
                validate_port(_settings.http_binding.port, "HTTP Binding Port");
                validate_scheme(_settings.http_binding.scheme, "HTTP Binding Scheme");
            }
            if (_settings.http_public_root != null) {
                // A default port comes from the scheme, so only an explicit port is range-checked.
                if (!_settings.http_public_root.IsDefaultPort) {
                    validate_port(_settings.http_public_root.Port, "HTTP Public Root Port");
                }
                validate_scheme(_settings.http_public_root.Scheme, "HTTP Public Root Scheme");
                // The host is checked only for being empty.
                validate_http_host(_settings.http_public_root.Host, "HTTP Public Root Host");
            }
        }

        private void validate_port(int port, string port_name) {
            // Accepts 0 through 65535. A binding port of 0 means no explicit port.
            if (port < 0 || port > 65535) {
                // port_name serves both as the exception's parameter name and as the label in its
                // message.
                throw new ArgumentOutOfRangeException(port_name, port, string.Format("Configuration settings is invalid. '{0}' value should be more than 0 and less than 65535.", port_name));
            }
        }

        private void validate_scheme(string scheme, string name) {
            bool validate_failed = true;
            string[] possible_schemes = _settings.possible_binding_schemes;
            foreach (var sch in possible_schemes) {
                // Comparison ignores case. A null scheme throws NullReferenceException instead of
                // the range error.
                if(sch.ToLower() == scheme.ToLower()) {
                    validate_failed = false;
                    break;
                }
            }

            if (validate_failed) {
                // The message lists every accepted scheme, for example "should be one of http,
                // https".
                throw new ArgumentOutOfRangeException(name, scheme, string.Format("Configuration settings is invalid. '{0}' value should be one of {1}.", name, string.Join(", ", possible_schemes)));
            }
        }

        /// <summary>
        /// Throws ArgumentException rather than ArgumentOutOfRangeException, and it is public where
        /// the port and scheme checks are private.
        /// </summary>
        public void validate_http_host(string host, string name) {
            if (string.IsNullOrEmpty(host)) {
                throw new ArgumentException(string.Format("Configuration settings is invalid. '{0}' should not be empty.", name));
            }
        }

        public void validate_path(string path, string name) {
            if (string.IsNullOrEmpty(path)) {
                throw new ArgumentException(string.Format("Configuration settings is invalid. '{0}' should not be empty.", name));
            }
        }
    }
}
