/*
 * Resolves a SQL Server host, instance and login to a full configuration, using the aliases and
 * records read from storage at construction. lookup tries the alias target first and the literal
 * host second, and from builds the result, decrypting a password only when the record holds a
 * token for the login. Dispose disposes and drops the records, so lookups must come before it,
 * while aliases still works afterwards.
 */
using System;
using System.Collections.Generic;

namespace torrirex.appserver.cfg.sql
{
    using records_t = List<sql_server_record>; 
    using aliases_t = List<alias_record>;

    public sealed class readable_sql_servers_data : readable_sql_servers, IDisposable
    {
        /// <summary>
        /// Copied from storage once; Dispose leaves it in place, so aliases still works on a
        /// disposed instance.
        /// </summary>
        private readonly aliases_t _aliases;
        /// <summary>
        /// Not readonly because Dispose sets it to null; a second Dispose then returns at once.
        /// </summary>
        private records_t _records;

        public readable_sql_servers_data()
            : this(new sql_servers_storage(), new encrypter_factory_())
        {
            
        }

        public readable_sql_servers_data(sql_servers_storage storage, sql_servers_repository_encrypter_factory encrypter_factory)
        {
            _aliases = new aliases_t(storage.aliases());
            _records = new records_t();

            foreach( storage_record r in storage.records())
            {
                _records.Add(new sql_server_record(r, encrypter_factory));
            }
        }

        public void Dispose()
        {
            if (_records == null)
            {
                return;
            }

            foreach (var record in _records)
            {
                record.Dispose();
            }

            _records.Clear();
            _records = null;
        }

        public sql_server_configuration lookup(sql_server_configuration config)
        {
            // A null result, meaning no matching record, falls back to the configuration passed
            // in, unchanged.
            return lookup(config.host, config.instance_name, config.login) ?? config;
        }

        public sql_server_configuration lookup(string a_host, string a_instance_name, string a_login)
        {
            // A null host or instance is treated as empty, so an empty instance name matches
            // records stored with an empty instance name.
            var host          = a_host ?? "";
            var instance_name = a_instance_name ?? "";

            if (host == "")
            {
                throw new Exception("Cannot find SQL Server information because not enough information in the request. Please specify SQL Server host name.");
            }

            if (_records.Count == 0)
            {
                return null;
            }

            // Example: if alias prod-db points to SRV01, a request for prod-db/SQLEXPRESS first
            // looks for SRV01/SQLEXPRESS and, failing that, for a record whose machine name is
            // literally prod-db.
            string machine_name = lookup_machine_name_by_alias(host);
            
            sql_server_record record;
            if (!String.IsNullOrEmpty(machine_name))
            {
                record = find_by(_records, machine_name, instance_name);

                if (record != null)
                {
                   // The result keeps the requested host, while the record's own machine name goes
                   // into machine_name.
                   return from(record, host, a_login);
                }
            }

            record = find_by(_records, host, instance_name);

            if (record == null)
            {
                return null;
            }

            return from(record, host, a_login);
        }

        private sql_server_configuration from(sql_server_record record, string host, string login)
        {
            var res = new sql_server_configuration
                {
                    host          = host,
                    machine_name  = record.machine_name,
                    instance_name = record.instance_name,
                    port          = record.port,
                    edition       = record.edition,
                    version       = record.version,
                    login         = login,
                    password      = null
                };

            string encryption_key;
            string token;

            // The password stays null unless a login is given and the record holds a token for it;
            // a blank login skips the token search entirely.
            if (!String.IsNullOrEmpty(login) && record.find_token_by_login(login, out encryption_key, out token))
            {
                res.password = record.decrypt_password(encryption_key, token);
            }

            return res;
        }

        static sql_server_record find_by(records_t records, string machine_name, string instance)
        {
            // Both names compare case-insensitively; with duplicate records the first in list
            // order wins.
            return records.Find(x =>
                                    { 
                                        return (0 == String.Compare(x.machine_name, machine_name, true)) && 
                                            (0 == String.Compare(x.instance_name, instance, true));
                                    });
        }

        private string lookup_machine_name_by_alias(string host)
        {
            var alias = _aliases.Find(x => String.Compare(x.alias_name, host, true) == 0);

            // An unknown alias yields an empty string, which lookup treats as no alias.
            return alias != null ? alias.machine_name : "";
        }

        public IEnumerable<sql_server_alias> aliases()
        {
            foreach( var x in _aliases)
            {
                yield return new sql_server_alias{alias_name = x.alias_name, machine_name = x.machine_name};
            }
        }
    }
}
