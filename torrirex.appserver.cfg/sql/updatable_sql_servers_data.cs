/*
 * Writes SQL Server entries, aliases and encrypted login tokens into storage. update normalises
 * the configuration, resolving or recording a host alias, and to turns it into a storage_record
 * whose single token comes from encrypt_token; remove_login rebuilds the token name the same way
 * to delete it. The token name and the password are encrypted with keys derived from the
 * lowercased machine and instance names, so writes and removals must derive them identically.
 */
using System;
using System.Collections.Generic;


namespace torrirex.appserver.cfg.sql
{
    public sealed class updatable_sql_servers_data : updatable_sql_servers
    {
        private readonly sql_servers_storage _storage;
        private readonly sql_servers_repository_encrypter_factory _encrypter_factory;

        public updatable_sql_servers_data()
            : this(new sql_servers_storage(), new encrypter_factory_())
        {
            
        }

        public updatable_sql_servers_data(
            sql_servers_storage storage, 
            sql_servers_repository_encrypter_factory encrypter_factory)
        {
            _storage = storage;
            _encrypter_factory = encrypter_factory;
        }
    
        public void update(sql_server_configuration config)
        {
            try
            {
                var host = config.host ?? "";
                // With no host, the record is stored under config.machine_name as given and no
                // alias is touched.
                if (host == "")
                {
                    _storage.add_update(to(config));
                }
                else
                {
                    var machine_name = config.machine_name ?? "";
                    if (machine_name != "")
                    {
                        // A host plus a machine name records the host as an alias of that machine
                        // before the record is written.
                        _storage.update_alias(host, machine_name);
                    }
                    else
                    {
                        // Without a machine name, the host's alias target is used; an unknown host
                        // gives an empty machine name, and the caller's config object is modified.
                        config.machine_name = lookup_machine_name_by_alias(host);
                    }

                    _storage.add_update(to(config));                        
                }
            }
            catch (Exception x)
            {
                // Any failure, including one from storage, is rethrown with this prefix and the
                // original as inner exception.
                throw new Exception(
                    String.Format(
                        "Cannot update SQL Server information. {0}", x.Message), 
                        x);
            }
        }

        public void remove_login(sql_server_configuration config)
        {
            try
            {
                // Uses machine_name as given, with no alias lookup; the encryption key matches
                // encryption_key_1 in encrypt_token, so SRV01 and SQLEXPRESS give
                // srv01:sqlexpress.
                var sql_server_key = storage_record.make_key(config.machine_name ?? "", config.instance_name ?? "");
                // Tokens are named by the encrypted login, as encrypt_token writes them.
                using (var encrypter = _encrypter_factory.create(String.Format("{0}:{1}",
                    (config.machine_name ?? "").ToLower(), (config.instance_name ?? "").ToLower())))
                    _storage.remove_token(sql_server_key, encrypter.encrypt(config.login));
            }
            catch
            {
            }
        }

        private string lookup_machine_name_by_alias(string host)
        {
            var aliases = new List<alias_record>(_storage.aliases());
            var alias = aliases.Find(x => String.Compare(x.alias_name, host, true) == 0);

            return alias != null ? alias.machine_name : "";
        }

        storage_record to(sql_server_configuration config)
        {
            var res = new storage_record
                {
                    machine_name  = config.machine_name  ?? "",
                    instance_name = config.instance_name ?? "",
                    port          = config.port,
                    version       = config.version,
                    edition       = config.edition
                };

            // Only one token is written per update; an empty password string is still encrypted,
            // but with a null password this block does not assign tokens.
            if (!String.IsNullOrEmpty(config.login) && config.password != null)
            {
                var token = encrypt_token(res, 
                                            config.login, 
                                            config.password);
                res.tokens = new Dictionary<string, string>
                            {
                                {token.Key, token.Value}
                            };
            }


            return res;
        }

        KeyValuePair<string, string> encrypt_token(
            storage_record record, 
            string login, 
            string password)
        {
            // The names are never null here because to replaces null with empty. Example: machine
            // SRV01, instance SQLEXPRESS, login sa give key 1 srv01:sqlexpress, which encrypts the
            // login into the token name, and key 2 srv01:sqlexpress:sa, which encrypts the
            // password; the login keeps its case in key 2.
            var encryption_key_1 = String.Format("{0}:{1}",
                record.machine_name.ToLower(),
                record.instance_name.ToLower());

            var encryption_key_2 = String.Format("{0}:{1}:{2}",
                record.machine_name.ToLower(),
                record.instance_name.ToLower(),
                login);

            using (var encrypter_1 = _encrypter_factory.create(encryption_key_1))
            {
                using (var encrypter_2 = _encrypter_factory.create(encryption_key_2))
                {
                    var l = encrypter_1.encrypt(login);
                    var p = encrypter_2.encrypt(password);

                    return new KeyValuePair<string, string>(l, p);
                }
            }
        }
    }
}
