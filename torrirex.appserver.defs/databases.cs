/*
 * Describes hosted databases and the service that manages them. Data contracts carry connection
 * details, server properties, subsystem references, licensing usage, request counts and status,
 * and database_info gathers them. The database interface starts and stops one database, reports
 * problems and raises events with its DataContext. The databases WCF contract starts, stops and
 * lists databases by name; its attach, detach and lookup members are not service operations.
 */
using System;
using System.Data.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace torrirex.appserver.defs
{
    /// <summary>
    /// Credentials and location used to connect to a hosted database. Only the server and the
    /// database are in the data contract; the login and password stay on this side.
    /// </summary>
    [Serializable]
    [DataContract]
    public struct db_connection_params
    {
        [DataMember]
        public string server;
        [DataMember]
        public string database;
        public string login;
        public string password;

        public db_connection_params(string server, string database, string login, string password)
        {
            this.server = server;
            this.database = database;
            this.login = login;
            this.password = password;
        }

        /// <summary>
        /// Formats as login @ server;database and leaves out the password. For example, login
        /// "user", server "srv1" and database "main" give "user @ srv1;main".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} @ {1};{2}", login, server, database);
        }
    }

    /// <summary>
    /// A named integer value; database_info carries an array of them in db_traits.
    /// </summary>
    [Serializable]
    [DataContract]
    public class db_trait
    {
        [DataMember]
        public string name;

        [DataMember]
        public int value;
    }

    #region database_info

    /// <summary>
    /// Every field defaults to an empty string, never null, on a new instance.
    /// </summary>
    [Serializable]
    [DataContract]
    public class database_server_properties
    {
        /// <summary>
        ///     e.g. 12.00.5540
        /// </summary>
        [DataMember]
        public string full_version = "";

        /// <summary>
        ///     e.g. "Standard Edition"
        /// </summary>
        [DataMember]
        public string edition = "";

        [DataMember]
        public string machine_name = "";

        [DataMember]
        public string server_name = "";
    }

    /// <summary>
    /// Reference to a configured subsystem: its id, its database version, and an app server host
    /// name and instance name. All fields default to empty.
    /// </summary>
    [Serializable]
    [DataContract]
    public class subsystem_configuration
    {
        [DataMember]
        public string id = "";

        [DataMember]
        public string db_version = "";

        [DataMember]
        public string appserver_hostname = "";

        [DataMember]
        public string appserver_instance_name = "";
    }

    /// <summary>
    /// Flags selecting optional parts of database_info. The values start at bit 1, so none is 0 and
    /// bit 0 is unused. For example, portal_address | subsystem_configurations is 2 | 4 = 6.
    /// </summary>
    [Flags]
    public enum database_info_details_enum
    {
        none = 0,
        portal_address = 1 << 1,
        subsystem_configurations = 1 << 2
    }

    /// <summary>
    /// Pairs per-database figures with total and licensed figures, for sizes and for proofs, all as
    /// 64-bit values.
    /// </summary>
    [Serializable]
    [DataContract]
    public class licensing_usage
    {
        [DataMember]
        public long db_dr_size;

        [DataMember]
        public long total_dr_size;

        [DataMember]
        public long total_licensed_size;

        [DataMember]
        public long db_proofs;

        [DataMember]
        public long total_proofs;

        [DataMember]
        public long total_licensed_proofs;
    }

    [Serializable]
    [DataContract]
    public class request_statistics
    {
        /// <summary>
        ///     Number of users in this db.
        /// </summary>
        [DataMember]
        public long users_count;

        /// <summary>
        ///     Number of users that are logged in via Web Client (via cookies).
        /// </summary>
        [DataMember]
        public long web_users_count;

        /// <summary>
        ///     Total number of requests.
        /// </summary>
        [DataMember]
        public long requests_count;
    }

    /// <summary>
    /// EnumMember puts each name into the data contract; a default value is stopped, which is 0.
    /// </summary>
    [Serializable]
    [DataContract]
    public enum database_status_enum
    {
        [EnumMember]
        stopped = 0,

        [EnumMember]
        starting = 1,

        [EnumMember]
        running = 2,

        [EnumMember]
        stopping = 3
    }

    /// <summary>
    /// Short form returned by get_database_name_list: the name, and the status both as an enum and
    /// as text.
    /// </summary>
    [Serializable]
    [DataContract]
    public class database_basic_info
    {
        [DataMember]
        public string name;

        [DataMember]
        public database_status_enum status;

        [DataMember]
        public string status_str;
    }

    /// <summary>
    /// Full record returned by get_list, get_database_info, get_db_links_info and database_status.
    /// The details flags match its portal_address and subsystem_configurations fields.
    /// </summary>
    [Serializable]
    [DataContract]
    public class database_info
    {
        [DataMember]
        public string name;

        [DataMember]
        public database_status_enum status;

        [DataMember]
        public string status_str;

        [DataMember]
        public string app_family;

        [DataMember]
        public string db_version;

        [DataMember]
        public string product_line;

        [DataMember]
        public db_trait[] db_traits;

        /// <summary>
        /// Only the server and the database travel with this object.
        /// </summary>
        [DataMember]
        public db_connection_params db_connection_params;

        [DataMember]
        public database_server_properties database_server_properties;

        [DataMember]
        public string startup_message;

        [DataMember]
        public startup_problem[] startup_problems;

        [DataMember]
        public plugin_info[] plugins;

        [DataMember]
        public solution_info[] solutions;

        /// <summary>
        ///     Web client access address.
        /// </summary>
        [DataMember]
        public string web_address;

        /// <summary>
        ///     Web services access address.
        /// </summary>
        [DataMember]
        public string ws_address;

        /// <summary>
        ///     Address of portal which is registered with this DB.
        /// </summary>
        [DataMember]
        public string portal_address;

        /// <summary>
        ///     Configured subsystems references.
        /// </summary>
        [DataMember]
        public subsystem_configuration[] subsystem_configurations;

        /// <summary>
        ///     Request statistics.
        /// </summary>
        [DataMember]
        public request_statistics request_statistics;

        /// <summary>
        ///     Licensing statistics.
        /// </summary>
        [DataMember]
        public licensing_usage licensing_usage;
    }

    /// <summary>
    /// One hosted database: its info, start and stop, problem reporting and applying pending
    /// solutions. Handlers of both events receive the LINQ to SQL DataContext and a string-keyed
    /// dictionary of values.
    /// </summary>
    public interface database
    {
        string name { get; }

        database_info get_info(database_info_details_enum details);

        void start();

        void stop();

        event Action<DataContext, System.Collections.Generic.IDictionary<string, object>> before_commit_transaction;

        event Action<DataContext, System.Collections.Generic.IDictionary<string, object>> data_posted;

        void report_problem(startup_problem problem);

        void apply_pending_solutions();
    }

    /// <summary>
    /// WCF service contract in the torrirex.appserver.databases namespace. Only members marked
    /// OperationContract are callable by service clients, and they exchange the data contracts
    /// above.
    /// </summary>
    [ServiceContract(Namespace = "torrirex.appserver.databases")]
    public interface databases
    {
        /// <summary>
        /// The request methods return nothing; status is read back through get_database_info,
        /// get_list or database_status.
        /// </summary>
        [OperationContract]
        void request_start(string name);

        [OperationContract]
        void request_stop(string name);

        [OperationContract]
        void request_restart(string name);

        [OperationContract]
        void request_start_all();

        [OperationContract]
        void request_stop_all();

        [OperationContract]
        database_basic_info[] get_database_name_list();

        [OperationContract]
        database_info[] get_list(database_info_details_enum details);

        [OperationContract]
        database_info get_database_info(string name, database_info_details_enum details);

        [OperationContract]
        void register_configured_subsystem(string name, string id);

        [OperationContract]
        void set_portal_address(string name, string address);

        /// <summary>
        /// attach, detach, databases and the indexer carry no OperationContract, so only in-process
        /// code that holds the interface can use them.
        /// </summary>
        void attach(string name, db_connection_params connection_params);

        void detach(string name);

        database[] databases { get; }

        database this[string name] { get; }

        [OperationContract]
        database_info[] get_db_links_info();

        [OperationContract]
        database_info database_status(string name);
    }

    #endregion

    /// <summary>
    /// Holds -1 as the marker for repeating without end. jobs.create takes an int repeat_count that
    /// such a marker can fill.
    /// </summary>
    public class jobs_constants
    {
        public const int REPEAT_INDEFINITELY = -1;
    }
}
