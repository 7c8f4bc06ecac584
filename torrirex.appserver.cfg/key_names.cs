/*
 * Names the configuration keys and values that the app server reads and writes through its
 * configuration storage; golinks_urls, for one, looks up golinks_address as a root key. Being
 * const, each string is copied at compile time into every assembly that uses it, so changing one
 * needs those assemblies rebuilt. Changing a string also leaves values already stored under the
 * old name unreachable.
 */
using torrirex.appserver.defs;

namespace torrirex.appserver.cfg
{
	public class key_names
	{
		public const string golinks_address = "GoLinks Address";
		public const string tcp_orb_port = "TCP ORB Port";
		public const string http_public_root = "HTTP Public Root";
		public const string https_public_root = "HTTPS Public Root";
		public const string http_binding_root = "HTTP Binding";

		public const string db_links = "Db Links";
		public const string db_links_server = "Server";
		public const string db_links_database = "Database";
		public const string db_links_login = "Login";
		public const string db_links_password = "Password";

		public const string licenses = "Licenses";

		public const string licenses_certificate_text = "certificate_text";
		/// <summary>
		/// The stored names here, Data and Data2, differ from the identifiers, so search by the
		/// string when tracing stored values.
		/// </summary>
		public const string licenses_installation_dates = "Data";
		public const string last_licenses_installation_dates = "Data2";

		public const string system_id = "System ID";
		public const string product_line = "Product Line";
		public const string product_name = "Product Name";
		public const string package_build = "Package Build";

		public const string installation_id = "Installation ID";
		public const string package_id = "Package ID";
		public const string customer_id = "Customer ID";

		public const string deployment_page_shortcut_path = "Public Root URL Shortcut";

		public const string feedback_sender = "Feedback Sender";
		public const string feedback_application_path = "Feedback";

		public const string sandbox_mode = "Sandbox";
		public const string sandbox_request_url = "Sandbox Request URL";

		public const string usage_statistics = "Usage Statistics";
		public const string statistics_address = "Statistics Address";
		public const string statistics_period = "Statistics Period";
		public const string statistics_forced_onstart = "Statistics Forced OnStart";
		public const string statistics_next_date = "Statistics Next Date";
		public const string statistics_last_date = "Statistics Last Date";

	}

}
