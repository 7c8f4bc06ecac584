/*
 * Declares the contracts shared by the settings file and its in-memory collection. record_type
 * tags each parsed line, format_handler lets callers change output lines, config_file_interface
 * loads or stores a whole file, and config_settings_interface is the enumerable string store keyed
 * by "section/key" names.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace torrirex.config_file
{
    public enum record_type{ Blank, Comment, Value, Section };
    /// <summary>
    /// The returned string replaces the line that would have been written.
    /// </summary>
    public delegate string format_handler(record_type type, object value, string line);

    public interface config_file_interface
    {
        config_settings_interface load();
        config_file store(config_settings_interface dictionary);
        string file_name { get; }
    }
    /// <summary>
    /// Enumeration must yield key strings, since config_file.store casts each item to string.
    /// </summary>
    public interface config_settings_interface : IEnumerable
    {
        config_settings_interface add(string key, string value);
        /// save collection into application settings;
        void save_settings_collection(string container_key_prefix, System.Collections.Specialized.NameValueCollection[] to_save);
        void save_settings_collection(string container_key_prefix, System.Collections.IDictionary to_save, config_settings.Object2StringHandler morph_value);
        void read_settings_collection(string container_key_prefix, System.Collections.IDictionary res, config_settings.String2ObjectHandler morph_value);
        System.Collections.Specialized.NameValueCollection[] read_settings_collection(string container_key_prefix);
        config_settings_interface set(string key, string value);
        /// <summary>
        /// config_file.store treats a null result as an absent key and drops that line from the
        /// file.
        /// </summary>
        string this[string key] { get; set; }
        void remove(string key);
        IEnumerable<string> keys { get; }
    }
}
