/*
 * Opens a fresh reader or writer over the shared storage and encrypter factory for each call.
 * Reads build a readable_sql_servers_data snapshot and dispose it when done, so every lookup sees
 * storage as it is at that moment; writes go through a new updatable_sql_servers_data.
 */
using System.Collections.Generic;

namespace torrirex.appserver.cfg.sql
{
    public sealed class sql_servers_repository : sql_servers
    {
        private readonly sql_servers_storage _storage;
        private readonly sql_servers_repository_encrypter_factory _encrypter_factory;

        public sql_servers_repository()
            : this(new sql_servers_storage())
        {
        }

        public sql_servers_repository(sql_servers_storage storage)
            : this(storage, new encrypter_factory_())
        {
        }

        public sql_servers_repository(
            sql_servers_storage storage, 
            sql_servers_repository_encrypter_factory encrypter_factory)
        {
            _storage = storage;
            _encrypter_factory = encrypter_factory;
        }

        public sql_server_configuration lookup(sql_server_configuration config)
        {
            // The snapshot's records are disposed when the using block ends, after the returned
            // configuration has been built from them.
            using (var readable = new readable_sql_servers_data(_storage, _encrypter_factory))
            {
                return readable.lookup(config);
            }
        }

        public sql_server_configuration lookup(string a_host, string a_instance_name, string a_login)
        {
            using (var readable = new readable_sql_servers_data(_storage, _encrypter_factory))
            {
                return readable.lookup(a_host, a_instance_name, a_login);
            }
        }

        public IEnumerable<sql_server_alias> aliases()
        {
            using (var readable = new readable_sql_servers_data(_storage, _encrypter_factory))
            {
                // The returned sequence is lazy and runs after the reader is disposed; it reads
                // only the alias list, which Dispose leaves intact.
                return readable.aliases();
            }
        }

        public void update(sql_server_configuration config)
        {
            // updatable_sql_servers_data is not disposable, so no using block is needed.
            var updatable = new updatable_sql_servers_data(_storage, _encrypter_factory);
            updatable.update(config);
        }

        public void remove_login(sql_server_configuration config)
        {
            var updatable = new updatable_sql_servers_data(_storage, _encrypter_factory);
            updatable.remove_login(config);
        }
    }       
}
