/*
 * Puts Microsoft.Win32 registry keys behind the registry and registry_key abstractions, and lets
 * reg_key_params name a key by root and path so it can be opened, created or deleted later. Every
 * method here that hands back a key goes through wrap, so a missing key comes back as null rather
 * than as a wrapper around null.
 */
using Microsoft.Win32;

namespace torrirex.utils
{
    /// <summary>
    /// The machine's registry through Microsoft.Win32.Registry.
    /// </summary>
    public class windows_registry : registry
    {
        public registry_key LocalMachine
        {
            // Each read builds a new wrapper around the same root key.
            get { return windows_registry_key.wrap(Registry.LocalMachine); }
        }
    }

    public class windows_registry_key : registry_key
    {
        private readonly RegistryKey key_;

        private windows_registry_key(RegistryKey key)
        {
            key_ = key;
        }

        /// <summary>
        /// A missing key (null) stays null.
        /// </summary>
        public static registry_key wrap(RegistryKey key)
        {
            return key == null ? null : new windows_registry_key(key);
        }

        public string Name { get { return key_.Name; } }
        public string[] GetValueNames() { return key_.GetValueNames(); }
        public object GetValue(string name) { return key_.GetValue(name); }
        public object GetValue(string name, object default_value) { return key_.GetValue(name, default_value); }
        public RegistryValueKind GetValueKind(string name) { return key_.GetValueKind(name); }
        public void SetValue(string name, object value) { key_.SetValue(name, value); }
        public void SetValue(string name, object value, RegistryValueKind value_kind) { key_.SetValue(name, value, value_kind); }
        /// <summary>
        /// Passing false means that deleting a value which is not there does not throw.
        /// </summary>
        public void DeleteValue(string name) { key_.DeleteValue(name, false); }
        public string[] GetSubKeyNames() { return key_.GetSubKeyNames(); }
        /// <summary>
        /// RegistryKey.OpenSubKey returns null for a missing key, and wrap passes that null on
        /// unchanged.
        /// </summary>
        public registry_key OpenSubKey(string key_path) { return wrap(key_.OpenSubKey(key_path)); }
        public registry_key OpenSubKey(string key_path, bool writable) { return wrap(key_.OpenSubKey(key_path, writable)); }
        public registry_key CreateSubKey(string key_path) { return wrap(key_.CreateSubKey(key_path)); }
        public void DeleteSubKeyTree(string key_path) { key_.DeleteSubKeyTree(key_path); }
        public void Close() { key_.Close(); }
        /// <summary>
        /// Dispose closes the key just as Close does, so a using block over a wrapper releases the
        /// underlying handle.
        /// </summary>
        public void Dispose() { key_.Close(); }
    }

    /// <summary>
    /// A key given by its root and path, opened only when asked.
    /// </summary>
    public class reg_key_params
    {
        private readonly registry_key root_;
        private readonly string path_;

        public reg_key_params(registry_key root, string path)
        {
            root_ = root;
            path_ = path;
        }

        public reg_key_params subkey(string name)
        {
            // Only builds a longer path, for example "Software" and "App" give "Software\App";
            // nothing is opened or checked here.
            return new reg_key_params(root_, path_ + "\\" + name);
        }

        /// <summary>
        /// Read only; null when the key is missing.
        /// </summary>
        public registry_key open()
        {
            return root_.OpenSubKey(path_);
        }

        public registry_key open(bool writable)
        {
            // Like open(), this returns null when the key is missing, and writable asks for write
            // access.
            return root_.OpenSubKey(path_, writable);
        }

        /// <summary>
        /// Opens the key for writing, creating it and its parents when missing.
        /// </summary>
        public registry_key create()
        {
            return root_.CreateSubKey(path_);
        }

        public void delete_tree()
        {
            // Removes the key together with all of its subkeys and values.
            root_.DeleteSubKeyTree(path_);
        }
    }
}
