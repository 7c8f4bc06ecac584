/*
 * Reads and writes one server instance's settings under the local-machine registry through the
 * injected registry abstraction, and builds the key locations for its subkeys. Each value accessor
 * opens or creates the instance root key afresh and disposes it. A null key counts as missing, so
 * reads fall back to their defaults and writes are skipped. The system id comes from three
 * root-key values and is cached once update_system_id runs. The deployment shortcut path stored
 * under the root key drives creation of a link file through internet_shortcut_file_storage.
 */
using System;
using System.IO;

using Microsoft.Win32;

namespace torrirex.appserver.cfg {
	using global::torrirex.utils;

	public class cfg_storage {
		private readonly string _instance_name;
		private system_id _system_id;
		private readonly registry _registry;
		private readonly internet_shortcut_file_storage _url_file_storage;

		public string instance_name => _instance_name;

		/// <summary>
		/// Returns the id passed to the constructor or cached by update_system_id; otherwise it
		/// rereads the registry on every access without caching the result.
		/// </summary>
		public system_id system_id => _system_id ?? read_system_id();

		public cfg_storage(string instance_name) : this(new windows_registry(), instance_name, null) {
		}

		public cfg_storage(string instance_name, system_id sys_id) : this(new windows_registry(), instance_name, sys_id) {
		}

		public cfg_storage(registry registry, string instance_name) : this(registry, instance_name, null) {
		}

		/// <summary>
		/// The shorter constructors default to the Windows registry and the Windows shortcut
		/// writers; a null sys_id means the id is read lazily from the registry.
		/// </summary>
		public cfg_storage(registry registry, string instance_name, system_id sys_id)
			: this(registry, instance_name, sys_id, new windows_internet_shortcut_file(), new windows_lnk_shortcut_file()) {
		}

		public cfg_storage(registry registry, string instance_name, system_id sys_id, internet_shortcut_file url_file, lnk_shortcut_file lnk_file) {
			_registry = registry;
			_instance_name = instance_name;
			_system_id = sys_id;

			_url_file_storage = new internet_shortcut_file_storage(url_file, lnk_file);
		}

		private string root_key_path => get_root_key_path(instance_name);

		/// <summary>
		/// Appends a dot and the instance name to the fixed server path, so an instance named A
		/// maps to a path ending in Server.A, while a null or empty name gives the bare path.
		/// </summary>
		public static string get_root_key_path(string instance) {
			var instance_dot = "";
			if (!string.IsNullOrEmpty(instance)) {
				instance_dot = "." + instance;
			}
			return string.Format(@"Software\{0}ObvaZo\Server", Wow6432Node) + instance_dot;
		}

		static string Wow6432Node {
			get {
				// A pointer size above 4 bytes means a 64-bit process, and only then is the
				// Wow6432Node segment inserted into the paths built here.
				var is_64bit = IntPtr.Size > 4;
				return is_64bit ? @"Wow6432Node\\" : "";
			}
		}

		/// <summary>
		/// A null result from open is taken to mean the instance root key is absent.
		/// </summary>
		public bool exists() {
			using ( var r = root_key.open() )
				return r != null;
		}

#pragma warning disable CA1721
		public reg_key_params root_key => new reg_key_params(_registry.LocalMachine, root_key_path);

		/// <summary>
		/// Uses the same instance path, but nests it under the machine Classes key instead of
		/// directly under Software.
		/// </summary>
		public reg_key_params private_root_key =>
			new reg_key_params(_registry.LocalMachine, string.Format(@"Software\{0}Classes", Wow6432Node)).subkey(root_key_path);

		public reg_key_params odbc_key =>
			new reg_key_params(_registry.LocalMachine, string.Format(@"SOFTWARE\{0}ODBC\ODBC.INI", Wow6432Node));

		/// <summary>
		/// Current links live under "Db Links v2", backups append their suffix after that, and the
		/// v1 key is the bare "Db Links".
		/// </summary>
		public reg_key_params db_links_key => db_links_key_with_suffix(" " + db_links_verion);

		public const string db_links_verion = "v2";

		public reg_key_params db_links_key_backup(string suffix) => db_links_key_with_suffix(" " + db_links_verion + suffix);

		public reg_key_params db_links_key_v1 => db_links_key_with_suffix("");

		private reg_key_params db_links_key_with_suffix(string suffix) {
			return root_key.subkey("Db Links" + suffix);
		}

		public reg_key_params licenses_key => root_key.subkey("Licenses");

		public reg_key_params licenses_installation_dates_key => private_root_key.subkey("Data");

		public reg_key_params last_licenses_installation_dates_key => private_root_key.subkey("Data2");

		public string product_name => get_root_key_value("Product Name", "");

		public string package_build => get_root_key_value("Package Build", "");

		public string package_id => get_root_key_value("Package ID", "");

		public string installation_id {
			get { return get_root_key_value("Installation ID", ""); }
			set { set_root_key_value("Installation ID", value); }
		}

		public string feedback_sender => get_root_key_value("Feedback Sender", "");

		public string feedback_application_path => get_root_key_value("Feedback", "");

		/// <summary>
		/// Any nonzero value enables sandbox mode; a missing value, or one whose stored type does
		/// not unbox to int, reads as 0 through get_nothrow.
		/// </summary>
		public bool sandbox_mode => get_root_key_value("Sandbox", 0) != 0;

		public string sandbox_request_url => get_root_key_value("Sandbox Request URL", "");

		public string deployment_page_shortcut_path {
			get { return get_root_key_value("Public Root URL Shortcut", ""); }
			// The path is written only when it is non-empty, so assigning null or empty leaves any
			// stored path unchanged.
			set {
				using ( var k = root_key.create() )
					if ( k != null && !string.IsNullOrEmpty(value) )
						k.SetValue("Public Root URL Shortcut", value);
			}
		}
#pragma warning restore CA1721

		/// <summary>
		/// Does nothing when no shortcut path is stored. The link name joins the product line, the
		/// instance name and "deployment". Any failure while saving is swallowed, so the caller is
		/// never interrupted.
		/// </summary>
		internal void create_deployment_url_shortcut(Uri http_public_root) {
			var shortcut_path = deployment_page_shortcut_path;
			if ( string.IsNullOrEmpty(shortcut_path) )
				return;
			try {
				var system_id = read_system_id();
				var shortcut_name = $"{system_id.product_line}-{instance_name}-deployment";
				var lnk_folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ObvaZo");
				_url_file_storage.save(http_public_root.ToString(), shortcut_path, lnk_folder, shortcut_name);
			} catch ( Exception ) {
			}
		}

		/// <summary>
		/// A missing root key gives a default system_id; an individual value that is missing or of
		/// another type falls back to empty or 0.
		/// </summary>
		private system_id read_system_id() {
			using ( var k = root_key.open() ) {
				if ( k == null ) {
					return new system_id();
				}
				var customer_id = get_nothrow<string>(k.GetValue("Customer ID"), "");
				var instance_id = get_nothrow<int>(k.GetValue("System ID"), 0);
				var product = get_nothrow<string>(k.GetValue("Product Line"), "");
				return new system_id(customer_id, instance_id, product);
			}
		}

		/// <summary>
		/// Writes only a non-empty customer id and a nonzero instance id, and never writes the
		/// product line here. It then rereads all three values and caches them, so system_id stops
		/// querying the registry. A null id only refreshes the cache.
		/// </summary>
		internal system_id update_system_id(system_id id) {
			if ( id != null ) {
				using ( var k = root_key.create() ) {
					if ( k != null ) {
						if ( !string.IsNullOrEmpty(id.customer_id) )
							k.SetValue("Customer ID", id.customer_id);
						if ( id.instance_id != 0 )
							k.SetValue("System ID", id.instance_id);
					}
				}
			}
			var sid = read_system_id();
			_system_id = sid;
			return sid;
		}

		public T get_root_key_value<T>(string key_name, T default_value) {
			using ( var k = root_key.open() )
				return k == null ? default_value : get_nothrow<T>(k.GetValue(key_name), default_value);
		}

		public void set_root_key_value<T>(string key_name, T value) {
			using ( var k = root_key.create() )
				if ( k != null )
					k.SetValue(key_name, value);
		}

		/// <summary>
		/// Uses a direct cast, which for value types is an unboxing: a boxed int read as int
		/// succeeds, but the same value read as long fails and the default is returned.
		/// </summary>
		private T get_nothrow<T>(object value, T default_value) {
			if ( value == null )
				return default_value;
			try {
				return (T)value;
			} catch {
			}
			return default_value;
		}

		public DateTime? get_root_key_datetime_value(string key_name) {
			var obj = get_root_key_value(key_name, "");
			DateTime dt;
			// Empty or unparseable text gives null rather than throwing.
			if ( obj != "" && DateTime.TryParse(obj, out dt) )
				return dt;
			return null;
		}

		public void set_root_key_datetime_value(string key_name, DateTime? value) {
			using ( var k = root_key.create() ) {
				if ( k != null ) {
					// Stored with the sortable "s" pattern, which has no time-zone part and which
					// TryParse above reads back; a null value deletes the entry instead.
					if ( value != null )
						k.SetValue(key_name, string.Format("{0:s}", value.Value));
					else
						k.DeleteValue(key_name);
				}
			}
		}
	}
}
