/*
 * Stores objects in the ASP.NET request cache under keys that key_provider builds from the
 * caller's key and a fixed separator. Every add and insert overload passes its arguments to one of
 * two full methods, and those methods call Cache.Add and Cache.Insert. Both give the entry an
 * absolute expiry, which is 10 minutes unless the caller sets another, and can tie the entry to a
 * file dependency. An entry whose file dependency can't be created is skipped without any error.
 * Adds and inserts lock on the shared Cache object, and removal callbacks log the removal before
 * they call the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using System.Linq;
using torrirex.logging;
using torrirex.utils;

/// <summary>
/// Represent cache store
/// http://cachemanager.codeplex.com/
/// </summary>
public class app_cache : application_cache_interface
{
    /// <summary>
    /// Passed to key_provider when keys are encoded, and used by decode_key to find where the
    /// caller's part of a stored key begins.
    /// </summary>
    public const string separator = "@@@_@@@";
    readonly base_name_provider_interface key_provider;

    private logging_helper logger_;
    /// <summary>
    /// The logger is created on first use and then reused.
    /// </summary>
    private logging_helper logger { get { return logger_ ?? (logger_ = new logging_helper("cache", torrirex.logging.application.logger)); } }
    #region class details
    class details
    {
        /// <summary>
        /// Returns null both when no file is given and when CacheDependency throws (for example, on
        /// a bad path), because the catch block discards the exception; callers can tell the two
        /// cases apart only by checking depended_file.
        /// </summary>
        public static CacheDependency create_dependency(string depended_file)
        {
            if (depended_file != null)
            {
                try
                {
                    return new CacheDependency(depended_file);
                }
                catch
                {
                }
            }
            return null;
        }

        public static string decode_key(string key)
        {
            if (key.IndexOf(separator) > -1)
            {
                return key.Substring(key.IndexOf(separator) + separator.Length);
            }

            return key;
        }
    }
    #endregion

    Cache cache;

    public app_cache(base_name_provider_interface key_provider)
    {
        this.key_provider = key_provider;
        // Reads HttpContext.Current, so the instance must be built while a request context exists;
        // reads through the indexer and get_all_keys also go through HttpContext.Current rather
        // than this field.
        this.cache = HttpContext.Current.Cache;
    }

    #region cache_interface Members

    public object this[string key]
    {
        get
        {
            // Returns null when nothing is stored under the encoded key.
            return HttpContext.Current.Cache[encode_key(key)];
        }
    }

    public cache_interface add(string key, object value)
    {
        return add(key, value, 10);
    }

    /// <summary>
    /// Removes this cache's entries, those under its own key prefix.
    /// </summary>
    public void clear()
    {
        // Matching keys are gathered in a first pass and removed in a second, so enumeration and
        // removal don't interleave.
        string prefix = encode_key("");
        var keys = new List<string>();
        foreach (System.Collections.DictionaryEntry entry in cache)
        {
            if (entry.Key.ToString().StartsWith(prefix)) keys.Add(entry.Key.ToString());
        }
        foreach (string key in keys) cache.Remove(key);
    }

    public application_cache_interface add(string key, object value, int minutes)
    {
        return add(key, value, null, minutes);
    }

    public application_cache_interface add(string key, object value, string depended_file)
    {
        return add(key, value, depended_file, 10);
    }

    public application_cache_interface add(string key, object value, string depended_file, Action<string, object> remove_callback)
    {
        return add(key, value, depended_file, true, remove_callback);
    }

    public application_cache_interface add(string key, object value, string depended_file, bool need_encode_key, Action<string, object> remove_callback)
    {
        return add(key, value, depended_file, 10, need_encode_key, remove_callback);
    }
    public application_cache_interface add(string key, object value, string depended_file, int minutes)
    {
        return add(key, value, depended_file, minutes, null);
    }
    public application_cache_interface add(string key, object value, string depended_file, int minutes, Action<string, object> remove_callback)
    {
        return add(key, value, depended_file, minutes, true, remove_callback);
    }
    public application_cache_interface add(string key, object value, string depended_file, int minutes, bool need_encode_key, Action<string, object> remove_callback)
    {
        // Locks the Cache object itself, so every instance that uses the same cache serializes its
        // adds and inserts.
        lock (cache)
        {
            logger.info("add info to cache, key={0}, object={1}, dependent file={2}, minutes={3}", key, value, depended_file, minutes);
            var dependency = details.create_dependency(depended_file);

            logger.info("(depended_file != null) = {0}", depended_file != null);
            logger.info("(CacheDependency == null) = {0}", null == dependency);

            // When a dependency file was given but no dependency could be made, nothing is stored
            // and the call still returns this.
            if (depended_file != null && dependency == null) return this;

            logger.info("successfully adding...");

            // Cache.Add keeps an entry that already exists under the same key. The expiry is
            // absolute: minutes = 10 removes the entry 10 minutes after this call whether or not
            // it is read, and TimeSpan.Zero turns sliding expiry off.
            cache.Add(need_encode_key ? encode_key(key) : key,
                      value,
                      dependency,
                      DateTime.Now.AddMinutes(minutes),
                      TimeSpan.Zero, CacheItemPriority.Default,
                      delegate(string key1, object value1, CacheItemRemovedReason reason)
                                     {
                                         logger.info("removing added from cache {0}, {1}, because of: {2}",
                                                     key1, value1, reason);
                                         // key1 is the key as stored in the cache, which is the
                                         // encoded form unless need_encode_key was false.
                                         if (remove_callback != null) remove_callback(key1, value1);
                                     });
        }

        return this;
    }

    public application_cache_interface insert(string key, object value)
    {
        return insert(key, value, 10);
    }

    public application_cache_interface insert(string key, object value, int minutes)
    {
        return insert(key, value, null, minutes);
    }

    public application_cache_interface insert(string key, object value, string depended_file)
    {
        return insert(key, value, depended_file, 10);
    }

    public application_cache_interface insert(string key, object value, string depended_file, int minutes)
    {
        lock (cache)
        {
            logger.info("insert info to cache, key={0}, object={1}, dependent file={2}, minutes={3}", key, value, depended_file, minutes);
            var dependency = details.create_dependency(depended_file);

            logger.info("(depended_file != null) = {0}", depended_file != null);
            logger.info("(CacheDependency == null) = {0}", null == dependency);

            if (depended_file != null && dependency == null) return this;

            logger.info("successfully adding...");

            // Unlike Add, Cache.Insert overwrites any existing entry under the key. The key is
            // always encoded here, and the removal delegate only logs.
            cache.Insert(encode_key(key),
                              value,
                              dependency,
                              DateTime.Now.AddMinutes(minutes),
                              TimeSpan.Zero, CacheItemPriority.Default,
                              delegate(string key1, object value1, CacheItemRemovedReason reason)
                                             {
                                                 logger.info("removing inserted from cache {0}, {1}, because of: {2}",
                                                             key1, value1, reason);
                                             });
        }
        return this;
    }

    public void remove(string key)
    {
        cache.Remove(encode_key(key));
    }

    /// <summary>
    /// Enumerates the whole cache, not only this instance's prefix, and strips each key's prefix,
    /// so entries from different prefixes can yield the same name.
    /// </summary>
    public string[] get_all_keys()
    {
        var result = new List<string>();
        foreach(System.Collections.DictionaryEntry entry in HttpContext.Current.Cache)
        {
            result.Add(details.decode_key(entry.Key.ToString()));
        }
        return result.ToArray();
    }
    #endregion

    public string encode_key(string key)
    {
        // The stored key is whatever key_provider builds from the caller's key and the separator;
        // clear relies on encode_key("") yielding the common prefix.
        return key_provider.get_key_name(key, separator);
    }
}
