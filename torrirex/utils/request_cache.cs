/*
 * A per-request key-value cache, stored as one HybridDictionary inside HttpContext.Current.Items,
 * so entries last only for the current HTTP request. Writes create the dictionary on demand
 * through ensure_cache. Reads, clear, remove and key listing go through with_cache, which skips
 * the action when no dictionary exists yet. Every member needs a current HttpContext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace torrirex.utils
{
    public class request_cache : request_cache_interface, cache_interface
    {
        delegate void do_with(IDictionary obj);
        const string INSTANCE_KEY = "torrirex.utils.request_cache";

        public object this[string key]
        {
            get
            {
                object res = null;
                with_cache(delegate(IDictionary cache)
                    {
                        // A missing key, or no dictionary yet, gives null.
                        res = cache[key];
                    });
                return res;
            }
        }

        public cache_interface add(string key, object value) 
        {
            ensure_cache();
            with_cache(delegate(IDictionary cache)
                {
                    // Add throws on a duplicate key; insert overwrites.
                    cache.Add(key, value);
                });
            return this;
        }

        public void clear() 
        {
            with_cache(delegate(IDictionary cache)
            {
                cache.Clear();
            });
        }

        public cache_interface insert(string key, object value) 
        {
            ensure_cache();
            with_cache(delegate(IDictionary cache)
                {
                    cache[key] = value;
                });
            return this;
        }

        public void remove(string key)
        {
            with_cache(delegate(IDictionary cache)
            {
                cache.Remove(key);
            });
        }

        public string[] get_all_keys() 
        {
            // Stays an empty array when the request has no cache yet.
            string[] res = new string[] { };
            with_cache(delegate(IDictionary cache)
            {
                res = new string[cache.Keys.Count];
                // The keys are copied out, so the array stays valid after later changes to the
                // cache.
                cache.Keys.CopyTo(res, 0);
            });
            return res;
        }

        private void ensure_cache() 
        {
            if (!HttpContext.Current.Items.Contains(INSTANCE_KEY))
                HttpContext.Current.Items.Add(INSTANCE_KEY, new HybridDictionary());
        }

        /// <summary>
        /// With no dictionary the action never runs, so reads and removals do nothing.
        /// </summary>
        private void with_cache(do_with action) 
        {
            if (HttpContext.Current.Items.Contains(INSTANCE_KEY))
                action((IDictionary)HttpContext.Current.Items[INSTANCE_KEY]);
        }


    }
}
