/*
 * Stores named database links as registry subkeys under a root key, one subkey per link holding
 * Server, Database, Login and Password values. databases_cfg_storage lists, reads, adds, renames,
 * deletes and backs up these links through locations, which maps a link name to its subkey.
 * Passwords are written in their encrypted form and converted to and from plain link info only
 * through the db_link_encrypter. A missing root key counts as empty for listing, bulk deletion and
 * backup, but as an error when reading a single link.
 */
using System.Collections.Generic;
using torrirex.utils;
using torrirex.utils.encryption;

namespace torrirex.appserver.cfg.databases
{
    public sealed class databases_cfg_storage
    {
        /// <summary>
        /// Defaults to an RC2-based tagging encrypter and to the storage's db_links_key as the
        /// root.
        /// </summary>
        public databases_cfg_storage(cfg_storage storage)
            : this(storage, new db_link_encrypter(new dotnet_rc2_tagging_encrypter()))
        { }

        public databases_cfg_storage(cfg_storage storage, db_link_encrypter crypter)
            : this(storage.instance_name, new locations(storage.db_links_key), crypter)
        { }

        public databases_cfg_storage(string instance_name, locations locations, db_link_encrypter crypter)
        {
            this.instance_name = instance_name;
            _locations = locations;
            _crypter = crypter;
        }
        public string instance_name { get; private set; }
        readonly locations _locations;
        readonly db_link_encrypter _crypter;
        /// <summary>
        /// Returns an empty array, not null, when the root key does not exist.
        /// </summary>
        public string[] db_link_names()
        {
            using (var links_key = _locations.links_key.open())
            {
                return links_key != null ? links_key.GetSubKeyNames() : new string[0];
            }
        }

        /// <summary>
        /// Throws for an empty name, a missing root key or a missing link subkey. Absent values
        /// read as empty strings, and the password stays encrypted until decrypt is called.
        /// </summary>
        public stored_db_link_info stored_db_link(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new System.Exception("Database has empty name.");
            if (_locations.exists)
            {
                using (var link_key = _locations.link_key(name).open())
                {
                    if (link_key == null)
                        throw new System.Exception(string.Format("There is no database attached as '{0}'.", name));
                    return new stored_db_link_info()
                             {
                                 name = name,
                                 sql_server = (string)link_key.GetValue("Server", ""),
                                 sql_database = (string)link_key.GetValue("Database", ""),
                                 sql_login = (string)link_key.GetValue("Login", ""),
                                 sql_password = new encrypted((string)link_key.GetValue("Password", "")),
                             };
                }
            }
            throw new System.Exception(string.Format("There is no database attached as '{0}'.", name));
        }

        public void add(stored_db_link_info link)
        {
            if (string.IsNullOrEmpty(link.name))
                throw new System.Exception("Database has empty name.");
            var names = db_link_names();
            // Name comparison ignores case, so "Sales" and "sales" count as the same link.
            if (contains(names, link.name))
                throw new System.Exception(string.Format("Database '{0}' is already attached.", link.name));
            create(link);
        }

        public void update(string old_link, stored_db_link_info link)
        {
            if (string.IsNullOrEmpty(old_link) || string.IsNullOrEmpty(link.name))
                throw new System.Exception("Database has empty name.");
            var names = db_link_names();
            // The duplicate check is skipped when the new name equals old_link ignoring case, so a
            // link can be saved under its own name or with only its case changed. The old subkey
            // is deleted before the new one is written.
            if (contains(names, link.name) && string.Compare(old_link, link.name, true) != 0)
                throw new System.Exception(string.Format("Database '{0}' is already attached.", link.name));
            delete(old_link);
            create(link);
        }

        public void remove(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new System.Exception("Database has empty name.");
            delete(name);
        }

        public void remove()
        {
            delete_all();
        }

        public void delete(string name)
        {
            _locations.link_key(name).delete_tree();
        }

        public void create(stored_db_link_info link)
        {
            create(link, _locations);
        }

        /// <summary>
        /// Writes all four values into the link's subkey under the given locations; the password
        /// goes in as sql_password.value, its encrypted text.
        /// </summary>
        void create(stored_db_link_info link, locations locations)
        {
            using (var link_key = locations.link_key(link.name).create())
            {
                link_key.SetValue(@"Server", link.sql_server);
                link_key.SetValue(@"Database", link.sql_database);
                link_key.SetValue(@"Login", link.sql_login);
                link_key.SetValue(@"Password", link.sql_password.value);
            }
        }

        public stored_db_link_info encrypt(db_link_info db_link)
        {
            return _crypter.encrypt(db_link);
        }

        public db_link_info decrypt(stored_db_link_info db_link)
        {
            return _crypter.decrypt(db_link);
        }

        /// <summary>
        /// Names are collected before any deletion, and a missing root makes this a no-op.
        /// </summary>
        void delete_all()
        {
            using (var links_key = _locations.links_key.open(true))
            {
                if (links_key == null)
                    return;
                var names = links_key.GetSubKeyNames();
                foreach (var n in names)
                    delete(n);
            }
        }

        static bool contains(IEnumerable<string> values, string v)
        {
            foreach (var i in values)
                if (i.Equals(v, System.StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        /// <summary>
        /// Copies each link by reading it back through stored_db_link from the current locations
        /// and writing it under backup_locations; a missing root copies nothing.
        /// </summary>
        public void backup(locations backup_locations)
        {
            using (var links_key = _locations.links_key.open())
            {
                if (links_key == null)
                    return;
                var names = links_key.GetSubKeyNames();
                foreach (var n in names)
                    create(stored_db_link(n), backup_locations);
            }
        }
    }

    /// <summary>
    /// Wraps the root registry key params; each link lives in a subkey named after it.
    /// </summary>
    public sealed class locations
    {
        public locations(reg_key_params root)
        {
            links_key = root;
        }

        public reg_key_params links_key { get; private set; }

        public reg_key_params link_key(string link_name)
        {
            return links_key.subkey(link_name);
        }
        /// <summary>
        /// Opens and immediately disposes the root key just to test whether it is present.
        /// </summary>
        public bool exists
        {
            get
            {
                using (var links_key = this.links_key.open())
                    return links_key != null;
            }
        }
    }

}
