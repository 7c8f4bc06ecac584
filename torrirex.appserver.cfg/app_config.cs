/*
 * Persists a single instance name as a small XML file, an instance element under a configuration
 * root, kept in a .configuration folder beside the application. The static load and update methods
 * turn an application path into that file's location and hand a file stream to the instance load
 * or save methods. Those two read and write the same element, so a saved file loads back
 * unchanged. Failures are absorbed: loading then yields an empty instance name, and updating
 * simply returns.
 */
using System.IO;
using System.Xml;

namespace torrirex.appserver.cfg
{
	public class app_config
	{
		public app_config()
			: this("")
		{
		}

		public app_config(string instance)
		{
			this.instance = instance;
		}

		public void load(Stream sm)
		{
			var doc = new XmlDocument() { XmlResolver = null };
			doc.Load(sm);
			var inst_node = doc.SelectSingleNode("/configuration/instance");
			// A missing element gives an empty name. Surrounding whitespace is trimmed, so a
			// hand-edited file with the value on its own line still reads the same.
			instance = inst_node != null ? (inst_node.InnerText ?? "").Trim() : "";
		}

		public void save(Stream sm)
		{
			var doc = new XmlDocument() { XmlResolver = null };
			var root = doc.AppendChild(doc.CreateElement("configuration"));
			var inst_node = root.AppendChild(doc.CreateElement("instance"));
			inst_node.AppendChild(doc.CreateTextNode(instance));

			doc.Save(sm);
			sm.Flush();
		}

		public static app_config load(string app_path)
		{
			string config_dir = config_path(app_path);
			string file_path = Path.Combine(config_dir, instance_cfg_file_name);
			return load_config(file_path);
		}

		public static void update(string app_path, app_config config)
		{
			string config_dir = config_path(app_path);
			string file_path = Path.Combine(config_dir, instance_cfg_file_name);
			update_config(file_path, config);
		}

		public static app_config load_config(string file_path)
		{
			try
			{
				// A missing file, or any read or parse error, ends in the default config below,
				// whose instance is empty.
				if (File.Exists(file_path))
					using (var sr = File.OpenRead(file_path))
					{
						var cfg = new app_config();
						cfg.load(sr);
						return cfg;
					}
			}
			catch
			{
			}

			return new app_config();
		}

		public static void update_config(string file_path, app_config config)
		{
			try
			{
				var dir = Path.GetDirectoryName(file_path);
				if (!Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}

				using (var sr = File.Create(file_path))
				{
					config.save(sr);
					sr.Flush();
					sr.Close();
				}
			}
			catch
			{
			}
		}

		private static string config_path(string app_path)
		{
			// A path ending in a separator is taken as the directory itself; otherwise its last
			// segment is dropped. For example, C:\app\server.exe and C:\app\ both become
			// C:\app\.configuration\.
			string path = app_path.EndsWith("\\") || app_path.EndsWith("/") ?
				app_path : Path.GetDirectoryName(app_path);
			return Path.Combine(path, configuration_root_path) + "\\";
		}

		public const string configuration_root_path = ".configuration";
		public const string instance_cfg_file_name = "instance.config";

		/// <summary>
		/// Only the constructors and load(Stream) set this.
		/// </summary>
		public string instance { get; private set; }
	}

}
