using System;
using torrirex.utils.encryption;

namespace torrirex.appserver.cfg.sql
{
    /// <summary>
    /// Encrypts and decrypts under the key it was created with.
    /// </summary>
    public interface sql_servers_repository_encrypter : IDisposable
    {
        string encrypt(string value);
        string decrypt(string value);
    }

    public interface sql_servers_repository_encrypter_factory
    {
        sql_servers_repository_encrypter create(string encryption_key);
    }

    /// <summary>
    /// RC2 with a tag, the result as Base64. The same value under the same key always encrypts the
    /// same, so a login's token is found by the login's encrypted form.
    /// </summary>
    public class encrypter_factory_ : sql_servers_repository_encrypter_factory
    {
        public sql_servers_repository_encrypter create(string encryption_key)
        {
            return new rc2_encrypter(encryption_key);
        }

        private sealed class rc2_encrypter : sql_servers_repository_encrypter
        {
            private readonly encrypter _encrypter = new dotnet_rc2_tagging_encrypter();
            private string _key;

            public rc2_encrypter(string key)
            {
                _key = key;
            }

            public string encrypt(string value)
            {
                return Convert.ToBase64String(_encrypter.encrypt(_key, value));
            }

            public string decrypt(string value)
            {
                return _encrypter.decrypt(_key, Convert.FromBase64String(value));
            }

            public void Dispose()
            {
                _key = null;
            }
        }
    }

    /// <summary>
    /// A stored SQL Server record whose tokens can be read: each token's name is the login
    /// encrypted under "machine:instance" and its value the password encrypted under
    /// "machine:instance:login", with machine and instance lowercased.
    /// </summary>
    public class sql_server_record : IDisposable
    {
        private storage_record _record;
        private readonly sql_servers_repository_encrypter_factory _factory;

        public sql_server_record(storage_record record, sql_servers_repository_encrypter_factory factory)
        {
            _record = record;
            _factory = factory;
        }

        public string machine_name { get { return _record.machine_name; } }
        public string instance_name { get { return _record.instance_name; } }
        public int port { get { return _record.port; } }
        public string edition { get { return _record.edition; } }
        public string version { get { return _record.version; } }

        public bool find_token_by_login(string login, out string encryption_key, out string token)
        {
            string record_key = string.Format("{0}:{1}", machine_name.ToLower(), instance_name.ToLower());
            using (var encrypter = _factory.create(record_key))
            {
                encryption_key = record_key + ":" + login;
                return _record.tokens.TryGetValue(encrypter.encrypt(login), out token);
            }
        }

        public string decrypt_password(string encryption_key, string token)
        {
            using (var encrypter = _factory.create(encryption_key))
                return encrypter.decrypt(token);
        }

        public void Dispose()
        {
            _record = null;
        }
    }
}
