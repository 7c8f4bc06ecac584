/*
 * Supplies the endpoint addresses and sending schedule for statistics, trial requests and
 * feedback, read from and written to root values of the shared cfg_storage. channel_storage maps
 * each setting to a named value and derives every endpoint from one base address. channel_config
 * wraps it, adds common query parameters to most endpoints, clamps the sending period and creates
 * the installation id on demand.
 */
using System;
using torrirex.utils;
using torrirex.appserver.defs;

namespace torrirex.appserver.cfg
{
    public class channel_storage
    {
        public channel_storage(cfg_storage storage)
        {
            _storage = storage;
        }
        readonly cfg_storage _storage;

        public string product_line { get { return _storage.system_id.product_line; } }
        public string package_build { get { return _storage.package_build; } }

        /// <summary>
        /// An empty or missing "Statistics Address" falls back to a built-in default; since every
        /// endpoint derives from this base, one value redirects all of them.
        /// </summary>
        string channel_base_url
        {
            get
            {
                var address = _storage.get_root_key_value("Statistics Address", "");
                return !string.IsNullOrEmpty(address) ? address : "http://www.vendor.example/channel/";
            }
        }
        /// <summary>
        /// Each endpoint is the base joined with a fixed segment via uri_utility.cat; a malformed
        /// configured base makes the Uri constructor throw.
        /// </summary>
        public Uri trial_request_address { get { return new Uri(uri_utility.cat(channel_base_url, @"request_trial")); } }
        public Uri submit_stat_address { get { return new Uri(uri_utility.cat(channel_base_url, @"submit_stat")); } }
        public Uri submit_feedback_address { get { return new Uri(uri_utility.cat(channel_base_url, @"submit_feedback")); } }
        public Uri submit_feedback_file_address { get { return new Uri(uri_utility.cat(channel_base_url, @"submit_feedback_file")); } }

        /// <summary>
        /// Any positive stored value enables statistics; a missing value reads as 0 and disables
        /// it.
        /// </summary>
        public bool usage_statistics_allowed { get { return _storage.get_root_key_value("Usage Statistics", 0) > 0; } }
        public DateTime? next_sending_datetime
        {
            get { return _storage.get_root_key_datetime_value(@"Statistics Next Date"); }
            set { _storage.set_root_key_datetime_value(@"Statistics Next Date", value); }
        }
        public DateTime? last_sending_datetime
        {
            get { return _storage.get_root_key_datetime_value(@"Statistics Last Date"); }
            set { _storage.set_root_key_datetime_value(@"Statistics Last Date", value); }
        }
        public long sending_period_days
        {
            // -1 comes back when the value is absent, which channel_config treats as out of range.
            get { return _storage.get_root_key_value(@"Statistics Period", -1); }
            set { _storage.set_root_key_value(@"Statistics Period", (int)value); }
        }

        public string installation_id
        {
            get { return _storage.installation_id; }
            set { _storage.installation_id = value; }
        }

        public bool forced_sending_onstart { get { return _storage.get_root_key_value("Statistics Forced OnStart",0) > 0; } }
    }
    public class channel_config : MarshalByRefObject, channel_configuration
    {
        public static readonly long sending_period_days_default = 7;
        public static readonly long sending_period_days_max_limit = 21;

        public channel_config(channel_storage storage, golinks_urls golinks, appserver_configuration appserver_config)
        {
            _storage = storage;
            _golinks = golinks;
            _appserver_config = appserver_config;
        }
        readonly channel_storage _storage;
        readonly golinks_urls _golinks;
        readonly appserver_configuration _appserver_config;

        /// <summary>
        /// The query is the common golinks parameters plus this application's version parameters,
        /// joined by "&amp;"; assigning UriBuilder.Query replaces any query already present in
        /// addr.
        /// </summary>
        private Uri add_query_params(Uri addr)
        {
            var query_pars = _golinks.common_query_parameters();
            query_pars += @"&" + _golinks.query_parameters(new defs.golinks.application_version(){ app = @"appserver", platform = @"win", version = _appserver_config.build_version});
            UriBuilder ub = new UriBuilder(addr);
            ub.Query = query_pars;
            return ub.Uri;
        }
        public Uri trial_request_address { get { return add_query_params(_storage.trial_request_address); } }
        public Uri submit_stat_address { get { return add_query_params(_storage.submit_stat_address); } }
        /// <summary>
        /// Returned as stored, without the added query parameters.
        /// </summary>
        public Uri submit_feedback_address { get { return _storage.submit_feedback_address; } }
        public Uri submit_feedback_file_address { get { return add_query_params(_storage.submit_feedback_file_address); } }

        public DateTime? next_sending_datetime { get { return _storage.next_sending_datetime; } set { _storage.next_sending_datetime = value; } }
        public DateTime? last_sending_datetime { get { return _storage.last_sending_datetime; } set { _storage.last_sending_datetime = value; } }
        public long sending_period_days
        {
            get
            {
                var val = _storage.sending_period_days;
                // Example: a stored 30 exceeds the limit of 21 and yields 7; an absent value (-1)
                // yields 7; 14 and 0 are returned unchanged.
                return val < 0 || val > sending_period_days_max_limit ? sending_period_days_default : val;
            }
            set { _storage.sending_period_days = value; }
        }
        public bool usage_statistics_allowed { get { return _storage.usage_statistics_allowed; } }
        /// <summary>
        /// On first call a new GUID with its dashes removed (32 hex digits) is stored; later calls
        /// return that stored value.
        /// </summary>
        public string make_sure_installation_id_exists()
        {
            if (string.IsNullOrEmpty(_storage.installation_id))
                _storage.installation_id = Guid.NewGuid().ToString().Replace(@"-", @"");
            return _storage.installation_id;
        }
        public bool forced_sending_onstart { get { return _storage.forced_sending_onstart; } }
        
        /// <summary>
        /// A null lease means the remoting lifetime never expires, so remote callers keep a usable
        /// reference.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
