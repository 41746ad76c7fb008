/*
 * Keeps process-wide values in one static in-memory cache keyed by string, with no expiration set
 * on entries. Add only inserts keys that are not yet present, and Get returns default for missing
 * or mistyped entries. Prefix removal and full clearing list the cache's keys by reflection on a
 * non-public MemoryCache property; when that lookup finds nothing they remove nothing yet still
 * report success.
 */
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Transmission.Manager.Helpers {
    public static class GeoCache {
        /// <summary>
        /// Set to true in the static constructor and never changed, so every CacheEnable check
        /// passes.
        /// </summary>
        private static readonly bool EnableCache;

        /// <summary>
        /// The public setter lets callers swap the instance; all operations, including key
        /// enumeration, use whichever instance is current.
        /// </summary>
        public static MemoryCache Cache { get; set; }

        static GeoCache() {
            EnableCache = true;
            Cache = new MemoryCache(new MemoryCacheOptions());
        }

        /// <summary>
        /// First write wins: an existing key is not overwritten, so replacing a value needs
        /// Clear(key) followed by Add.
        /// </summary>
        public static void Add<T>(string key, T o) {
            try {
                if (CacheEnable()) {
                    if (!Exists(key)) {
                        Cache.Set(key, o);
                    }
                }
            }
            catch (Exception) {
                throw;
            }
        }

        /// <summary>
        /// Reads MemoryCache's non-public EntriesCollection by reflection, then each entry's Key
        /// property. If the property is missing or not an ICollection, the result is an empty list.
        /// Null keys become "" and are skipped with empty ones.
        /// </summary>
        private static List<string> GetAllKeysList() {
            // Get the 'EntriesCollection' Property from the memory cache.
            PropertyInfo? pi = typeof(MemoryCache).GetProperty("EntriesCollection", BindingFlags.NonPublic | BindingFlags.Instance);

            List<string> keys = new List<string>();

            if (pi != null) {
                if (pi.GetValue(Cache) is not ICollection entries) {
                    return new List<string>();
                }

                foreach (var item in entries) {
                    PropertyInfo? key = item.GetType().GetProperty("Key");
                    if(key != null) {
                        string k = (string)(key.GetValue(item) ?? "");
                        if (!string.IsNullOrEmpty(k)) {
                            keys.Add(k);
                        }
                    }
                }
            }
            return keys;
        }

        private static bool CacheEnable() {
            return EnableCache;
        }

        /// <summary>
        /// 清除本地缓存
        /// </summary> 
        public static bool Clear(string key) {
            bool result = false;
            // Returns true only when the key existed and was removed.
            if (CacheEnable()) {
                try {
                    if (Exists(key)) {
                        Cache.Remove(key);
                        result = true;
                    }
                }
                catch (Exception) {
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// 判断是否存在
        /// </summary>
        public static bool Exists(string key) {
            bool result = false;
            // Does not consult the enable flag; a key stored with a null value still counts as
            // present.
            if (Cache.TryGetValue(key, out object? value)) {
                result = true;
            }

            return result;
        }

        public static T? Get<T>(string key) {
            try {
                // TryGetValue<T> reports false when the stored value is not a T, so a type
                // mismatch returns default instead of throwing.
                if (CacheEnable() && Cache.TryGetValue<T>(key, out var cacheValue)) {
                    return cacheValue;
                }
                else {
                    return default;
                }
            }
            catch (Exception) {
                return default;
            }
        }

        /// <summary>
        /// Matches keys with culture-sensitive StartsWith: prefix "geo" removes "geo:1" and
        /// "geo:2". Returns true whenever caching is on, even if nothing matched.
        /// </summary>
        public static bool ClearFromTablePrefix(string key) {
            bool result = false;
            if (CacheEnable()) {
                List<string> keys = GetAllKeysList();
                List<string> prefixKeys = [];
                foreach (string k in keys) {
                    if (k.StartsWith(key)) {
                        prefixKeys.Add(k);
                    }
                }
                try {
                    foreach (string k in prefixKeys) {
                        Cache.Remove(k);
                    }
                    result = true;
                }
                catch (Exception) {
                    throw;
                }
            }
            return result;
        }

        /// <summary>
        /// Removes only the keys reflection could list, and returns true even when none were found.
        /// </summary>
        public static bool RemoveAllCache() {
            try {
                if (CacheEnable()) {
                    List<string> keys = GetAllKeysList();
                    foreach (string k in keys) {
                        Cache.Remove(k);
                    }
                }
                return true;
            }
            catch (Exception) {
                return false;
            }
        }
    }
}
