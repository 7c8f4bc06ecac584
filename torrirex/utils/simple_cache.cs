using System;
using System.Collections.Generic;
using System.Linq;


namespace torrirex.utils
{
    /// <summary>
    /// Holds objects by string key in an in-memory dictionary behind cache_interface; reading a
    /// missing key returns null instead of throwing.
    /// </summary>
    public class simple_cache : cache_interface
    {

        readonly Dictionary<string, Object> dict = new Dictionary<string, object>();



        public Object this[String key]
        {
            get
            {
                if (!dict.ContainsKey(key)) { return null; }
                return dict[key];
            }
        }


        public cache_interface add(string key, Object value)
        {
            // Dictionary.Add throws on a key already present, so replacing an entry needs remove
            // first; add returns the cache so calls can be chained.
            dict.Add(key, value);
            return this;
        }

        public void clear()
        {
            dict.Clear();
        }

        public void remove(string key)
        {
            dict.Remove(key);
        }

        public string[] get_all_keys()
        {
            return dict.Keys.ToArray();
        }

        
    }
}
