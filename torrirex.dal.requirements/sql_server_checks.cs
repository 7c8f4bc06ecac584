/*
 * Checks that a SQL Server instance, and optionally one of its databases, meets the application's
 * requirements, and throws descriptive exceptions when it does not. Callers can pass credentials,
 * a connection string or an open IDbConnection. Each overload builds the input for the next one
 * down, until the connection is wrapped in sql_server_database_impl and handed to the do_check_*
 * methods, which work only through the sql_server_database_facet interface. The server check
 * compares the product version against supported_versions. The database check also requires
 * compatibility level 80 and a current user of dbo. Each facet property runs its own single-value
 * query at the moment it is read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace torrirex.dal.requirements {

    /// <summary>
    /// Pairs a minimum version with the text shown to users in the unsupported-version message.
    /// </summary>
    public struct supported_version {
        public supported_version(Version version, string description) {
            this.version = version;
            this.description = description;
        }
        public string description;
        public Version version;
    }

    public class sql_server_checks_exception : Exception {
        public sql_server_checks_exception(string message) : base(message) { }
    }

    /// <summary>
    /// Carries the readable version text that was found, so callers can show it apart from the full
    /// message.
    /// </summary>
    public class sql_server_version_unsupported_exception : sql_server_checks_exception {
        public sql_server_version_unsupported_exception(string found_version)
            : base(string.Format(
                "The currently installed version of Microsoft SQL Server ({0}) is not supported. Supported versions are: {1}.", 
                found_version, sql_server_checks.supported_sqls_as_string())
            ) 
        {
            found_version_ = found_version;
        }

        public string found_version { get { return found_version_; } }

        private readonly string found_version_;
    }


    public class sql_server_checks {
        /// <summary>
        /// Joins the descriptions in table order, for example "Microsoft SQL Server 2005 (SP2),
        /// Microsoft SQL Server 2008 or later".
        /// </summary>
        public static string supported_sqls_as_string() {
            var descriptions = new List<string>();
            foreach (var vi in supported_versions) {
                descriptions.Add(vi.description);
            }
            return string.Join(", ", descriptions.ToArray()) + " or later";
        }


        /// <summary>
        /// Each entry sets the minimum build for its own major version only; do_check_version never
        /// compares across majors.
        /// </summary>
        public static supported_version[] supported_versions =
            new[] {
                new supported_version(
                new Version("9.00.3042"), "Microsoft SQL Server 2005 (SP2)")
                ,
                new supported_version(
                new Version("10.0.1600"), "Microsoft SQL Server 2008")
            };

        /// <summary>
        /// Uses SQL authentication with the given login, then runs the full server-plus-database
        /// check against the named database.
        /// </summary>
        public static void check_requirements(
            string server,
            string database,
            string login,
            string password,
            int connect_timeout
            ) {
            var connection_string_builder = new SqlConnectionStringBuilder();
            connection_string_builder.DataSource = server;
            connection_string_builder.InitialCatalog = database;
            connection_string_builder.UserID = login;
            connection_string_builder.Password = password;
            connection_string_builder.ConnectTimeout = connect_timeout;
            connection_string_builder.ApplicationName = "ObvaZo check sql server requirements (.net)";

            check_requirements(connection_string_builder.ConnectionString);
        }

        /// <summary>
        /// Connects to master because only server-wide properties are read here, so no particular
        /// database needs to exist.
        /// </summary>
        public static void check_server_requirements(
            string server,
            string login,
            string password,
            int connect_timeout
            ) {
            var connection_string_builder = new SqlConnectionStringBuilder();
            connection_string_builder.DataSource = server;
            connection_string_builder.InitialCatalog = "master";
            connection_string_builder.UserID = login;
            connection_string_builder.Password = password;
            connection_string_builder.ConnectTimeout = connect_timeout;
            connection_string_builder.ApplicationName = "ObvaZo check sql server requirements (.net)";

            check_server_requirements(connection_string_builder.ConnectionString);
        }

        /// <summary>
        /// The connection is opened and closed here, so the checks below always run on an open
        /// connection.
        /// </summary>
        public static void check_requirements(string conn_string) {
            using (var conn = new SqlConnection(conn_string)) {
                conn.Open();
                try {
                    check_requirements(conn);
                }
                finally {
                    conn.Close();
                }
            }
        }

        public static void check_server_requirements(string conn_string) {
            using (var conn = new SqlConnection(conn_string)) {
                conn.Open();
                try {
                    check_server_requirements(conn);
                }
                finally {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// The facet's Dispose does nothing, so the caller keeps ownership of conn and must close
        /// it.
        /// </summary>
        public static void check_requirements(IDbConnection conn) {
            do_check_requirements(new sql_server_database_impl(conn));
        }


        public static void check_server_requirements(IDbConnection conn) {
            do_check_server_requirements(new sql_server_database_impl(conn));
        }

        public static void do_check_server_requirements(sql_server_database_facet db) {
            string server_version = db.server_version;

            // A missing productversion value, for example when the query returns no row, is
            // treated as unsupported. The error then reports the readable line taken from
            // @@VERSION.
            if (null == server_version || false == do_check_version(new Version(server_version))) {
                throw
                    new sql_server_version_unsupported_exception(parse_sql_version(db.server_full_version));
            }
        }


        /// <summary>
        /// The server version is checked first, so an unsupported server is reported before any
        /// database-level problem.
        /// </summary>
        public static void do_check_requirements(sql_server_database_facet db) {
            do_check_server_requirements(db);

            // Each read of compatibility_level runs a new query, so the value in the message is
            // read again from the server. A missing row converts to 0 and fails here.
            if (80 != db.compatibility_level) {
                throw new sql_server_checks_exception(
                    string.Format(
                    "The database compatibility level must be set to 80. Current database compatibility level is {0}",
                    db.compatibility_level)
                    );
            }

            // The comparison is an ordinal string comparison, so only the exact lowercase name
            // "dbo" passes.
            if ("dbo" != db.user_name) {
                throw new sql_server_checks_exception(
                    "The specified SQL login is not a database owner");
            }
        }

        /// <summary>
        /// Example: 9.00.4035 matches the major-9 entry and passes. 9.00.1399 is below 9.00.3042
        /// and fails. 10.50.1600 passes through the major-10 entry.
        /// </summary>
        public static bool do_check_version(Version vi) {
            foreach (var supported in supported_versions) {
                if (vi.Major == supported.version.Major &&
                    vi >= supported.version) {
                        return true;
                }
            }

            // Majors with no table entry pass only above 10, so 11.0.2100 is accepted and 8.0.2039
            // is rejected.
            return vi.Major > 10;
        }

        public static string parse_sql_version(string version_text) {
            var strings = version_text.Split('\n');
            foreach (var s in strings) {
                if (s.Contains("SQL")) {
                    return s.Trim();
                }
            }

            return version_text;
        }

    }

    /// <summary>
    /// Abstracts the four server facts the checks need, so the do_check_* methods can run against
    /// any implementation of these properties.
    /// </summary>
    public interface sql_server_database_facet : IDisposable {
        string server_full_version { get; }
        string server_version { get; }

        int compatibility_level { get; }
        string user_name { get; }
    }


    /// <summary>
    /// Reads every property live from the wrapped connection on each access. Nothing is cached.
    /// </summary>
    public class sql_server_database_impl : sql_server_database_facet {
        public sql_server_database_impl(IDbConnection conn) {
            this.conn = conn;
        }


        public string server_full_version {
            get {
                return read_one_value_from_db(conn, "SELECT @@VERSION");
            }
        }

        public string server_version {
            get {
                return read_one_value_from_db(conn, "SELECT SERVERPROPERTY('productversion')");
            }
        }

        public int compatibility_level {
            get {
                var stmt = "select cast(cmptlevel as varchar(3)) from master.dbo.sysdatabases where name = db_name()";
                // The query casts the level to varchar so the generic reader can return it as a
                // string before it is converted to int.
                return Convert.ToInt32(read_one_value_from_db(conn, stmt));
            }
        }

        public string user_name {
            get {
                return read_one_value_from_db(conn, "select user_name()");
            }
        }

        public void Dispose() {
        }

        /// <summary>
        /// Executes the statement through SqlCommand, so conn is expected to be a SqlConnection. It
        /// returns the first column of the first row, cast directly to T.
        /// </summary>
        private static T read_one_value_from_db<T>(IDbConnection conn, string stmt) {
            SqlCommand cmd = new SqlCommand(stmt, conn as SqlConnection);
            SqlDataReader reader = cmd.ExecuteReader();
            try {
                if (null != reader && reader.Read()) {
                    return (T)reader[0];
                }
            }
            finally {
                if (null != reader) {
                    reader.Close();
                }
            }
            // An empty result gives default(T), which is null for the string overload used by
            // every property.
            return default(T);
        }

        private static string read_one_value_from_db(IDbConnection connection, string stmt) {
            return read_one_value_from_db<string>(connection, stmt);
        }

        private readonly IDbConnection conn;
    }
}
