/*
 * Builds redirect URLs from a configurable base address, a link id with optional
 * semicolon-separated parameters, and query parameters. The query parameters describe the
 * installed product and, optionally, the calling application. The base address comes from
 * cfg_storage and the product edition from the licensing container, and both are read afresh on
 * each call. Instances are remoting objects that are never expired by a lease.
 */
using System;
using System.Collections.Generic;
using torrirex.appserver.defs;
using torrirex.appserver.defs.golinks;
using torrirex.utils.encryption;

namespace torrirex.appserver.cfg
{
	public class golinks_urls : MarshalByRefObject, urls
	{
		private readonly cfg_storage _storage;
		private readonly licensing_container _lic_container;

		public golinks_urls(cfg_storage storage, licensing_container lic_container)
		{
			_storage = storage;
			_lic_container = lic_container;
		}

		private string golink_base_url
		{
			get
			{
				// An empty or missing stored address falls back to the built-in default.
				string address = _storage.get_root_key_value(key_names.golinks_address, "");
				return !string.IsNullOrEmpty(address)
					? address
					: "http://www.golinks.example/go/";
			}
		}

		//
		// urls
		//
		public string get(string id, string[] parameters, application_version source)
		{
			string s = golink_base_url;
			// Parameters are appended only when an id is given. For example, base B, id help,
			// parameters a and b, product workgroups, an empty edition, package 12 and no source
			// give Bhelp;a;b?product=workgroups&package=12.
			if (!string.IsNullOrEmpty(id))
			{
				s += id;

				if (parameters != null && parameters.Length > 0)
				{
					s += ";" + string.Join(";", parameters);
				}
			}

			s += "?" + common_query_parameters();

			string query_parameters = this.query_parameters(source);
			if (!string.IsNullOrEmpty(query_parameters))
			{
				s += "&" + query_parameters;
			}

			return s;
		}

		public string common_query_parameters()
		{
			return format_query_parameters(
				new KeyValuePair<string, string>("product", _storage.system_id.product_line),
				new KeyValuePair<string, string>("edition", _lic_container.licensing_data.product_edition),
				new KeyValuePair<string, string>("package", _storage.package_build)
				);
		}

		public string query_parameters(application_version source)
		{
			if (source != null)
			{
				return format_query_parameters(
					new KeyValuePair<string, string>("app", source.app),
					new KeyValuePair<string, string>("platform", source.platform),
					new KeyValuePair<string, string>("version", source.version)
				);
			}

			return string.Empty;
		}

		private static string format_query_parameters(params KeyValuePair<string, string>[] parameters)
		{
			List<string> query_params = new List<string>();

			foreach (var p in parameters)
			{
				// Values are trimmed and dropped if null or blank, so an empty edition leaves no
				// edition pair in the query.
				var v = p.Value == null ? null : p.Value.Trim();
				if (!string.IsNullOrEmpty(v))
				{
					query_params.Add(string.Format("{0}={1}", p.Key, v));
				}
			}

			return string.Join("&", query_params.ToArray());
		}

		public override object InitializeLifetimeService()
		{
			// A null lease makes the remoting runtime keep this object alive for the life of its
			// application domain.
			return null;
		}

	}
}
