/*
 * Keeps SQL Server records and host aliases in the registry under LocalMachine, through an
 * injected registry abstraction that defaults to windows_registry. Each record is a subkey of the
 * SQL key whose values hold edition, version, port and "key:"-prefixed tokens, while each alias is
 * a plain string value on the SQL key itself. Writers get the key from root_key.create() and
 * readers from root_key.open(), and a null key makes them do nothing or yield nothing. Names are
 * matched ignoring case, so an existing entry is updated rather than duplicated.
 */
using System;
using System.Collections.Generic;

using torrirex.utils;

namespace torrirex.appserver.cfg.sql
{
    public sealed class sql_servers_storage
    {
        public sql_servers_storage()
            :this(new windows_registry())
        {            
        }

        public sql_servers_storage(utils.registry registry)
        {            
            _registry = registry;
        }

        public void add_update(storage_record data)
        {
            // Only an exactly empty machine name is rejected here.
            if (data.machine_name == "")
            {
                throw new Exception("SQL Server host name is missing. Please specify SQL Server host name.");
            }

            using (registry_key home = root_key.create())
            {
                if (home == null)
                {
                    return;
                }

                // A case-insensitive match means an existing "HOST:INST" subkey is reused for a
                // key given as "host:inst".
                foreach (string key in home.GetSubKeyNames())
                {
                    if (String.Compare(key, data.key, true) == 0)
                    {
                        using (registry_key sub_home = home.OpenSubKey(key, true))
                        {
                            if (sub_home != null)
                            {
                                update(sub_home, data);
                            }
                        }
                        // Returns after the first match even if that subkey could not be opened,
                        // so no second subkey is created.
                        return;
                    }
                }

                using (registry_key sub_home = home.CreateSubKey(data.key))
                {
                    update(sub_home, data);
                }
            }
        }

        /// <summary>
        /// Deletes one token value from the record whose subkey name matches storage_record_id,
        /// ignoring case. Nothing happens when no record matches, and a null token_id targets the
        /// bare "key:" name.
        /// </summary>
        public void remove_token(string storage_record_id, string token_id)
        {
            using (var root = root_key.create())
            {
                if(root == null)
                {
                    return;
                }

                foreach(var name in root.GetSubKeyNames())
                {
                    if(String.Compare(name, storage_record_id, true) == 0)
                    {
                        using (var home = root.OpenSubKey(name, true))
                        {
                            if(home != null)
                            {
                                // Builds the name the same way update writes it, so token "abc"
                                // lives in value "key:abc".
                                home.DeleteValue("key:" + (token_id ?? ""));
                            }
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Lazy iterator: the root key stays open until enumeration finishes or the enumerator is
        /// disposed. Subkeys that fail to open are skipped.
        /// </summary>
        public IEnumerable<storage_record> records()
        {
            using (registry_key home = root_key.open())
            {
                if (home != null)
                {
                    foreach (string name in home.GetSubKeyNames())
                    {
                        using (registry_key instance = home.OpenSubKey(name))
                        {
                            if (instance != null)
                            {
                                yield return read(name, instance);
                            }
                        }
                    }                    
                }
            }
        }

        public IEnumerable<alias_record> aliases()
        {
            using (registry_key host_info_holder = root_key.open())
            {
                if (host_info_holder != null)
                {
                    foreach (string key in host_info_holder.GetValueNames())
                    {                                            
                        if(key != null)
                        {
                            // A value that is missing or not a string becomes "", so it is skipped
                            // along with blank ones.
                            var value = (host_info_holder.GetValue(key, "") as string ?? "").Trim();
                            if(value != "")
                            {
                                yield return new alias_record { alias_name = key, machine_name = value };
                            }                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On a case-insensitive match the existing value name keeps its casing. For example, with
        /// "DBHOST" stored, a call with "dbhost" overwrites "DBHOST"; otherwise a new value named
        /// host is added.
        /// </summary>
        public void update_alias(string host, string machine_name)
        {
            using (registry_key host_info_holder = root_key.create())
            {
                if (host_info_holder == null)
                {
                    return;
                }
                foreach (string key in host_info_holder.GetValueNames())
                {
                    if (key != null && String.Compare(key, host, true) == 0)
                    {
                        host_info_holder.SetValue(key, machine_name);
                        return;
                    }
                }
                host_info_holder.SetValue(host, machine_name);
            }
        }
        
        /// <summary>
        /// Writes only the fields that are set: a null edition or version, or a port of 0 or less,
        /// leaves the stored value as it was. Tokens are added or overwritten but never removed, so
        /// stored tokens missing from data.tokens survive.
        /// </summary>
        public void update(registry_key home, storage_record data)
        {
            if (data.edition != null)
            {
                home.SetValue("edition", data.edition);
            }
            if (data.version != null)
            {
                home.SetValue("version", data.version);
            }
            if (data.port > 0)
            {
                home.SetValue("port", data.port);
            }
            foreach (var pair in data.tokens)
            {
                home.SetValue("key:" + pair.Key, pair.Value);
            }
        }

        public storage_record read(string id, registry_key data)
        {
            // The id splits on ':', so "HOST:INST" gives machine "HOST" and instance "INST", while
            // "HOST" alone gives instance "". Parts after the second are ignored.
            var parts = id.Trim().Split(':');

            // Missing values fall back to "" or port 0, and a port stored as anything but an int
            // reads as 0.
            return new storage_record
            {
                machine_name = parts[0],
                instance_name = parts.Length > 1 ? parts[1].Trim() : "",
                edition = (data.GetValue("edition", "") as string ?? "").Trim(),
                version = (data.GetValue("version", "") as string ?? "").Trim(),
                port = (data.GetValue("port", 0) as int?) ?? 0,
                tokens = read_tokens(data)
            };
        }

        /// <summary>
        /// Collects every value whose name starts with "key:" in any casing, with the prefix
        /// stripped. A name that is exactly "key:" is skipped by the length check, so no empty
        /// token name appears.
        /// </summary>
        static IDictionary<string, string> read_tokens(registry_key data)
        {
            var tokens = new Dictionary<string, string>();

            var names = data.GetValueNames();
            foreach (var name in names)
            {
                if (name.ToLower().StartsWith("key:") && name.Length > 4)
                {
                    var value = (data.GetValue(name, "") as string ?? "").Trim();
                    tokens.Add(name.Substring(4), value);
                }
            }
            return tokens;
        }

        /// <summary>
        /// Returns the raw subkey names, such as "HOST:INST", or an empty array when the SQL key
        /// cannot be opened.
        /// </summary>
        public string[] instances()
        {
            using (registry_key home = root_key.open())
            {
                if (home != null)
                {
                    return home.GetSubKeyNames();
                }
            }
            return new string[] { };
        }

        /// <summary>
        /// Looks only at direct subkeys of where, comparing names ignoring case.
        /// </summary>
        public bool find(reg_key_params where, string name)
        {
            // A missing key holds no subkeys.
            using (registry_key home = where.open())
            {
                if (home == null)
                {
                    return false;
                }
                foreach (var item in home.GetSubKeyNames())
                {
                    if (String.Compare(item, name, true) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks for the "sql" subkey of the product root, which is the key that root_key_path
        /// names "SQL"; the two names agree because the comparison ignores case.
        /// </summary>
        public bool root_key_exists { get { return find(torrirex_root_key, "sql"); } }

        public reg_key_params root_key
        {
            get { return new reg_key_params(_registry.LocalMachine, root_key_path); }
        }

        static string root_key_path
        {
            get { return string.Format("{0}\\SQL", torrirex_root_key_path); }
        }

        public reg_key_params torrirex_root_key
        {
            get { return new reg_key_params(_registry.LocalMachine, torrirex_root_key_path); }
        }

        static string torrirex_root_key_path
        {
            get
            {
                return string.Format("Software\\{0}ObvaZo", Wow6432Node);
            }
        }

        static string Wow6432Node
        {
            get
            {
                // A pointer size of 4 bytes or less means a 32-bit process, which gets no extra
                // segment. A 64-bit process gets the Wow6432Node segment inserted after Software.
                if (IntPtr.Size <= 4)
                {
                    return "";
                }
                return "Wow6432Node\\\\";
            }
        }

        /// <summary>
        /// Injected through the constructor, and every key path is resolved against its
        /// LocalMachine.
        /// </summary>
        readonly utils.registry _registry;
    }
}
