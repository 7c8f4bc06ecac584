/*
 * Declares interfaces over registry access: registry exposes the local machine root key, and
 * registry_key the value and subkey operations, typed with Microsoft.Win32.RegistryValueKind.
 * RegChangeNotifyFilter is a bit-flag set, so its values combine with |; for example, Key | Value
 * is 0x0005.
 */
using System;

namespace torrirex.utils
{
    [Flags]
    public enum RegChangeNotifyFilter
    {
        Key = 0x0001,
        Attribute = 0x0002,
        Value = 0x0004,
        Security = 0x0008
    }

    public interface registry
    {
        registry_key LocalMachine { get; }
    }

    /// <summary>
    /// Keys are disposable, so each key obtained from OpenSubKey or CreateSubKey can be released
    /// with using or Close.
    /// </summary>
    public interface registry_key : IDisposable
    {
        string Name { get; }
        string[] GetValueNames();
        object GetValue(string name);
        object GetValue(string name, object default_value);
        Microsoft.Win32.RegistryValueKind GetValueKind(string name);
        void SetValue(string name, object value);
        void SetValue(string name, object value, Microsoft.Win32.RegistryValueKind value_kind);
        void DeleteValue(string name);
        string[] GetSubKeyNames();
        registry_key OpenSubKey(string key_path);
        registry_key OpenSubKey(string key_path, bool writable);
        registry_key CreateSubKey(string key_path);
        void DeleteSubKeyTree(string key_path);
        void Close();
    } 
}
