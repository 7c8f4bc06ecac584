/*
 * Keeps text settings by key in a dictionary, with a list that records each key's first insertion
 * so that keys come back in that order. Every write goes through the indexer and every removal
 * through remove, which keep the list and the dictionary holding the same keys. Arrays and
 * dictionaries are stored flat as keys under a "prefix/" path, and saving one first clears every
 * key under that prefix. bool_ turns the usual boolean words into bool values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace torrirex.config_file
{
    /// <summary>
    /// Settings as key/value text, in the order the keys were first added. Enumerating gives the
    /// keys; a missing key reads as null, and setting a key to null removes it.
    /// </summary>
    public class config_settings : config_settings_interface, ICloneable
    {
        /// <summary>
        /// Used by the dictionary overloads to turn each value into text when saving and back when
        /// reading.
        /// </summary>
        public delegate string Object2StringHandler(object value);
        public delegate object String2ObjectHandler(string value);

        /// <summary>
        /// Holds each key once, in first-insertion order, and must list exactly the keys of
        /// values_.
        /// </summary>
        private readonly List<string> keys_ = new List<string>();
        private readonly Dictionary<string, string> values_ = new Dictionary<string, string>();

        public void Add(string key, string value)
        {
            // Goes through the indexer, so a null value removes the key and the order list stays
            // in step.
            this[key] = value;
        }

        public config_settings_interface add(string key, string value)
        {
            Add(key, value);
            return this;
        }

        /// <summary>
        /// The same as add: an existing key keeps its place and takes the new value.
        /// </summary>
        public config_settings_interface set(string key, string value)
        {
            return add(key, value);
        }

        public void Clear()
        {
            keys_.Clear();
            values_.Clear();
        }

        public object Clone()
        {
            // Rebuilt with Add in key order, so the copy keeps the same order; the strings can be
            // shared because they are immutable.
            var res = new config_settings();
            foreach (string key in keys_)
                res.Add(key, values_[key]);
            return res;
        }

        public string this[string key]
        {
            get
            {
                string value;
                // A null key reads as null instead of reaching TryGetValue, which would throw.
                return key != null && values_.TryGetValue(key, out value) ? value : null;
            }
            set
            {
                if (value == null)
                {
                    remove(key);
                    return;
                }
                // Only a new key is appended, so setting a, b and then a again leaves the order a,
                // b.
                if (!values_.ContainsKey(key))
                    keys_.Add(key);
                values_[key] = value;
            }
        }

        public void remove(string key)
        {
            // The linear list removal runs only when the key was present.
            if (values_.Remove(key))
                keys_.Remove(key);
        }

        public IEnumerable<string> keys
        {
            // A snapshot, so callers can change the settings while they walk the keys.
            get { return keys_.ToArray(); }
        }

        public IEnumerator GetEnumerator()
        {
            return keys_.ToArray().GetEnumerator();
        }

        /// <summary>
        /// Item i of the collection is kept as "prefix/i/name" for each of its names.
        /// </summary>
        public void save_settings_collection(string container_key_prefix, NameValueCollection[] to_save)
        {
            // Old entries go first, so saving 2 items over 3 leaves no "prefix/2/..." keys behind.
            remove_prefixed(container_key_prefix);
            for (int i = 0; i < to_save.Length; ++i)
                foreach (string name in to_save[i])
                    this[string.Format("{0}/{1}/{2}", container_key_prefix, i, name)] = to_save[i][name];
        }

        public NameValueCollection[] read_settings_collection(string container_key_prefix)
        {
            var res = new SortedDictionary<int, NameValueCollection>();
            foreach (string key in prefixed(container_key_prefix))
            {
                // With prefix "p", the key "p/2/a/b" gives "2/a/b", and the split at the first '/'
                // gives index "2" and name "a/b".
                string[] parts = key.Substring(container_key_prefix.Length + 1).Split(new[] { '/' }, 2);
                int index;
                // Keys under the prefix with no second segment, or with an index that is not a
                // number, are skipped.
                if (parts.Length < 2 || !int.TryParse(parts[0], out index))
                    continue;
                if (!res.ContainsKey(index))
                    res[index] = new NameValueCollection();
                res[index][parts[1]] = this[key];
            }
            // The sorted indices close any gaps, so items 0 and 5 come back as a two-element
            // array.
            return new List<NameValueCollection>(res.Values).ToArray();
        }

        /// <summary>
        /// Each entry is kept as "prefix/key", its value made text by morph_value.
        /// </summary>
        public void save_settings_collection(string container_key_prefix, IDictionary to_save, Object2StringHandler morph_value)
        {
            remove_prefixed(container_key_prefix);
            foreach (DictionaryEntry e in to_save)
                this[container_key_prefix + "/" + e.Key] = morph_value(e.Value);
        }

        public void read_settings_collection(string container_key_prefix, IDictionary res, String2ObjectHandler morph_value)
        {
            foreach (string key in prefixed(container_key_prefix))
                res[key.Substring(container_key_prefix.Length + 1)] = morph_value(this[key]);
        }

        private List<string> prefixed(string prefix)
        {
            // The added "/" keeps prefix "a" from matching "ab/x"; the comparison is ordinal.
            return keys_.FindAll(k => k.StartsWith(prefix + "/", StringComparison.Ordinal));
        }

        private void remove_prefixed(string prefix)
        {
            // prefixed returns a new list, so removing keys inside the loop is allowed.
            foreach (string key in prefixed(prefix))
                remove(key);
        }
    }

    public static class bool_
    {
        /// <summary>
        /// Accepts true/false, yes/no, on/off and 1/0 in any case; anything else throws
        /// FormatException.
        /// </summary>
        public static bool parse(string value)
        {
            // Null becomes empty text, which matches no case and throws; " Yes " trims and lowers
            // to "yes", giving true.
            switch ((value ?? "").Trim().ToLowerInvariant())
            {
                case "true": case "yes": case "on": case "1":
                    return true;
                case "false": case "no": case "off": case "0":
                    return false;
                default:
                    throw new FormatException(string.Format("\"{0}\" is not a boolean value.", value));
            }
        }

        /// <summary>
        /// A null or unrecognized value gives default_value.
        /// </summary>
        public static bool parse(string value, bool default_value)
        {
            try
            {
                // Null returns the default before parse is called.
                return value == null ? default_value : parse(value);
            }
            catch (FormatException)
            {
                return default_value;
            }
        }
    }
}
