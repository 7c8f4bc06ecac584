/*
 * Manages named database links held by a databases storage object and keeps their SQL logins in
 * step with a separate store of SQL server configurations. Every read goes through
 * do_get_db_link_, which loads the stored record and decrypts it when it has a password. It then
 * prefers a password found in the server configurations for the same host, instance and login. The
 * writers add and update save to storage first, then push host, instance, login and password into
 * the server configurations and swallow any failure there. Each read opens a
 * readable_sql_servers_data for its duration, and enumeration keeps one open across all names.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using torrirex.appserver.cfg.sql;



namespace torrirex.appserver.cfg.databases
{
    public sealed class config : configuration
    {
        /// <summary>
        /// Chains instance name to cfg_storage to databases_cfg_storage, so every constructor ends
        /// in the one that sets _dbs_storage.
        /// </summary>
        public config(string instance_name) : 
            this(new cfg_storage(instance_name))
        {
        }

        public config(cfg_storage storage) : this(new databases_cfg_storage(storage))
        {
        }

        public config(databases_cfg_storage dbs_storage)
        {
            _dbs_storage = dbs_storage;
        }

        public string instance_name
        {
            get
            {
                return _dbs_storage.instance_name;
            }
        }

        /// <summary>
        /// Raw names from storage, including links that fail to load, which databases leaves out.
        /// </summary>
        public string[] names
        {
            get
            {
                return _dbs_storage.db_link_names();
            }
        }

        /// <summary>
        /// The iterator body runs on the first MoveNext. The server data is opened only when there
        /// are names and is disposed when enumeration finishes or is disposed. A failing name
        /// yields a default db_link_info and does not stop the loop.
        /// </summary>
        public IEnumerable<db_link_info> enumerate_databases()
        {
            string[] db_names = _dbs_storage.db_link_names();

            if (db_names.Length > 0)
            {
                using (readable_sql_servers_data sql_servers = new readable_sql_servers_data())
                {
                    foreach (string db_name in db_names)
                    {
                        yield return get_db_link_nothrow_(sql_servers, db_name);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only entries whose empty() is false.
        /// </summary>
        public db_link_info[] databases
        {
            get
            {
                List<db_link_info> dbs = new List<db_link_info>();

                foreach (db_link_info inf in enumerate_databases())
                {
                    if (!inf.empty())
                    {
                        dbs.Add(inf);
                    }
                }

                return dbs.ToArray();
            }
        }

        /// <summary>
        /// The link is encrypted before storing. The server configuration update decrypts it back
        /// to get the plain password.
        /// </summary>
        public void add(db_link_info db)
        {
            stored_db_link_info enc_db = _dbs_storage.encrypt(db);

            _dbs_storage.add(enc_db);

            // Runs only if storage add did not throw. Its own failures are swallowed, so add still
            // succeeds.
            try_update_login_in_sql_server_configurations(enc_db);
        }

        public void add(stored_db_link_info db)
        {
            _dbs_storage.add(db);

            try_update_login_in_sql_server_configurations(db);
        }

        /// <summary>
        /// Touches storage only; server configurations keep the login.
        /// </summary>
        public void remove(string db_name)
        {
            _dbs_storage.remove(db_name);
        }

        public void update(string old_name, stored_db_link_info db)
        {
            _dbs_storage.update(old_name, db);

            try_update_login_in_sql_server_configurations(db);
        }

        /// <summary>
        /// Unlike enumeration, any failure propagates to the caller.
        /// </summary>
        public db_link_info get(string db_name)
        {
            using (readable_sql_servers_data sql_servers = new readable_sql_servers_data())
            {
                return get_db_link_(sql_servers, db_name);
            }
        }

        /// <summary>
        /// Errors after the stored record is read are swallowed here, so a record whose password
        /// can't be found is returned with its empty password.
        /// </summary>
        public stored_db_link_info get_stored_format(string db_name)
        {
            using (readable_sql_servers_data sql_servers = new readable_sql_servers_data())
            {
                return get_stored_db_link_(sql_servers, db_name);
            }
        }

        public db_link_info decrypt(stored_db_link_info db)
        {
            return _dbs_storage.decrypt(db);
        }

        public stored_db_link_info encrypt(db_link_info db)
        {
            return _dbs_storage.encrypt(db);
        }

        private db_link_info get_db_link_nothrow_(readable_sql_servers sql_servers, string db_name)
        {
            try
            {
                return get_db_link_(sql_servers, db_name);
            }
            catch
            {
            }

            return new db_link_info { };
        }

        private db_link_info get_db_link_(readable_sql_servers sql_servers, string db_name)
        {
            stored_db_link_info stored_db;
            db_link_info db;

            do_get_db_link_(sql_servers, db_name, false, out stored_db, out db);

            return db;
        }

        private stored_db_link_info get_stored_db_link_(readable_sql_servers sql_servers, string db_name)
        {
            stored_db_link_info stored_db;
            db_link_info db;

            do_get_db_link_(sql_servers, db_name, true, out stored_db, out db);

            return stored_db;
        }

        private void do_get_db_link_(readable_sql_servers sql_servers, string db_name, bool stored, 
            out stored_db_link_info stored_db, out db_link_info db)
        {
            stored_db = _dbs_storage.stored_db_link(db_name);

            // The copy starts with a null password, so a record with no stored password has none
            // unless the lookup finds one.
            db = new db_link_info
            {
                name = stored_db.name,
                sql_server = stored_db.sql_server,
                sql_database = stored_db.sql_database,
                sql_login = stored_db.sql_login,
                sql_password = null
            };

            try
            {
                var login_is_missing = false;

                // An empty stored password means decryption is skipped. A null sql_password throws
                // here, inside the try.
                if (string.IsNullOrEmpty(stored_db.sql_password.value))
                {
                    login_is_missing = true;
                }
                else
                {
                    db = _dbs_storage.decrypt(stored_db);
                }

                var lookup_result = lookup_login_in_sql_server_configurations(sql_servers, db);

                // Example: stored password empty and no matching server configuration gives this
                // exception. It reaches get callers, but get_stored_format swallows it.
                if (login_is_missing && lookup_result == null)
                {
                    throw new Exception(string.Format("Cannot find the password for {0} database in both database and servers storages.", db_name));
                }

                // A server password that differs from the decrypted one wins. For the stored form,
                // the record is re-encrypted so it carries that password.
                if (lookup_result != null && db.sql_password != lookup_result)
                {
                    db.sql_password = lookup_result;

                    if (stored)
                    {
                        stored_db = _dbs_storage.encrypt(db);
                    }
                }
            }
            catch(Exception )
            {
                // Only the non-stored path rethrows; the stored path keeps stored_db as last
                // assigned.
                if (stored)
                {
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Splits the server string on ',' and then '\'. Example: "db01\SQLEXPRESS,1433" looks up
        /// host "db01", instance "SQLEXPRESS" and the link's login, with the port dropped. "db01"
        /// alone uses instance "". Any exception, such as a null sql_server, returns null.
        /// </summary>
        private static string lookup_login_in_sql_server_configurations(
            readable_sql_servers sql_servers, db_link_info db)
        {
            try
            {
                var server_parts = db.sql_server.Split(new[] { ',' });

                var host_n_instance = server_parts[0].Split(new[] { '\\' });

                var serv_conf = sql_servers.lookup(
                    host_n_instance[0],
                    (host_n_instance.Length > 1) ? host_n_instance[1] : "",
                    db.sql_login);

                return (serv_conf != null) ? serv_conf.password : null;
            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// Decrypts to get the plain password, then writes through a fresh
        /// updatable_sql_servers_data. Every failure is swallowed.
        /// </summary>
        private void try_update_login_in_sql_server_configurations(stored_db_link_info stored_db)
        {
            try
            {
                var db = _dbs_storage.decrypt(stored_db);

                try_update_login_in_sql_server_configurations(new updatable_sql_servers_data(), db);
            }
            catch
            {
            }
        }


        /// <summary>
        /// Parses host and instance the same way as the lookup, so an update and a later lookup
        /// address the same entry. Port 0, machine_name "", version and edition null are passed as
        /// given.
        /// </summary>
        private static void try_update_login_in_sql_server_configurations(updatable_sql_servers sql_servers, db_link_info db)
        {
            try
            {
                var server_parts = db.sql_server.Split(new[] { ',' });

                var host_n_instance = server_parts[0].Split(new[] { '\\' });

                var serv_conf = new sql_server_configuration
                {
                    host = host_n_instance[0],
                    machine_name = "",

                    instance_name = (host_n_instance.Length > 1) ? host_n_instance[1] : "",

                    port = 0,

                    version = null,
                    edition = null,

                    login = db.sql_login,
                    password = db.sql_password
                };

                sql_servers.update(serv_conf);
            }
            catch
            {
            }
        }

        private readonly databases_cfg_storage _dbs_storage;
    }
}
