/*
 * Implements configuration on top of a single cfg_storage object. Most scalar properties read
 * straight through to that storage. The constructor builds the databases, network and channel
 * sub-configurations over the same storage, so they all see one backing store. load refreshes only
 * the network part and validate_throw checks only the network part. to_log turns the key settings
 * into an indented, multi-line summary.
 */
using torrirex.appserver.cfg.network;
using torrirex.appserver.cfg.databases;

using torrirex.appserver.cfg;

namespace torrirex.appserver.cfg {
  public sealed class instance_config : configuration {
    readonly cfg_storage _storage;
    public cfg_storage storage { get { return _storage; } }

    public string instance_name { get { return _storage.instance_name; } }
    public string product_name { get { return _storage.product_name; } }
    public string package_version { get { return _storage.package_build; } }
    public string package_id { get { return _storage.package_id; } }
    public system_id system_id { get { return _storage.system_id; } }
    public string installation_id { get { return _storage.installation_id; } }
    public string feedback_sender { get { return _storage.feedback_sender; } }
    public string feedback_application_path { get { return _storage.feedback_application_path; } }
    public bool sandbox_mode { get { return _storage.sandbox_mode; } }
    public string sandbox_request_url { get { return _storage.sandbox_request_url; } }

    /// <summary>
    /// The interface view returns whatever databases_config currently holds, so assigning a new
    /// databases_config changes what this property returns.
    /// </summary>
    public databases.configuration databases { get { return databases_config; } }
    public network_settings network_settings { get { return network_config; } }

    public databases.config databases_config { get; set; }
    public network_config network_config { get; set; }
    public channel_storage channel_config { get; set; }

    /// <summary>
    /// Chains to the named constructor with an empty instance name.
    /// </summary>
    public instance_config()
      : this("") {
    }

    public instance_config(string instance_name): this(new cfg_storage(instance_name)) {
    }

    /// <summary>
    /// All three sub-configurations receive this one storage object, so values written through one
    /// are visible to the others.
    /// </summary>
    internal instance_config(cfg_storage storage) {
      _storage = storage;
      databases_config = new databases.config(storage);
      network_config    = new network_config(storage);
      channel_config =  new channel_storage(storage);
    }

    /// <summary>
    /// Only the network settings are loaded here; databases_config and channel_config are not
    /// reloaded by this call.
    /// </summary>
    public void load() {
      network_config.load();
    }

    public bool exists() {
      return _storage.exists();
    }

    public void validate_throw() {
      new validator(network_config).validate_throw();
    }

    public string to_log() {
      var dbs = databases;
      // A null names list is treated as empty, so the count and the join below still work and
      // print "Db Links (0): ".
      var db_names = dbs.names ?? new string[0];
      var nws = network_settings;
      var items = new System.Collections.Generic.List<string> {
        string.Format("Package: {0}",package_version),
        string.Format("Instance Name: '{0}'",instance_name),
        string.Format("HTTP Public Root: {0}", nws.http_public_root != null ? nws.http_public_root.ToString() : "empty (not set)"),
        string.Format("HTTPS Public Root: {0}", nws.https_public_root != null ? nws.https_public_root.ToString() : "empty (not set)"),
        string.Format("HTTP Binding: {0}",nws.http_binding != null ? nws.http_binding.ToString() : "empty (not set)"),
        string.Format("Db Links ({1}): {0}", string.Join(", ",db_names), db_names.Length),
        sandbox_mode ? string.Format("Running in sandbox mode. Sandbox requests URL: {0}",sandbox_request_url) : ""
      };
      // Each item goes on its own line, indented three spaces after a leading newline. When
      // sandbox mode is off, the last item is an empty string, so the text ends with an indented
      // blank line.
      return "\n   "+string.Join("\n   ",items.ToArray());
    }
  }
}
