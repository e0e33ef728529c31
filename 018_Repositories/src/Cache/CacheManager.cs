using System;
using System.Collections.Generic;
using Interfaces.Repository;

namespace Repositories.Cache
{
    /// <summary>
    /// Keeps values by key for lifeTime minutes. An expired or missing entry is computed again by
    /// getValue; a null result is returned but not kept, so the next call asks again. getValue runs
    /// outside the lock, so a slow look-up does not block other keys.
    /// </summary>
    public class CacheManager : ICacheManager
    {
        private readonly object _locker = new object();

        public Dictionary<string, CacheObject> Cache { get; set; } = new Dictionary<string, CacheObject>();

        public TCache GetCache<TCache>(string key, Func<TCache> getValue, int lifeTime = 720) where TCache : class
        {
            return (TCache)Get(key, () => getValue(), lifeTime);
        }

        public TCache GetCacheValue<TCache>(string key, Func<TCache> getValue, int lifeTime = 720) where TCache : struct
        {
            return (TCache)Get(key, () => getValue(), lifeTime);
        }

        public TCache? GetCacheNullableValue<TCache>(string key, Func<TCache?> getValue, int lifeTime = 720) where TCache : struct
        {
            return (TCache?)Get(key, () => getValue(), lifeTime);
        }

        public void ClearCache()
        {
            lock (_locker)
            {
                Cache.Clear();
            }
        }

        private object Get(string key, Func<object> getValue, int lifeTime)
        {
            lock (_locker)
            {
                // TimeStamp is the moment the entry expires.
                if (Cache.TryGetValue(key, out var cached) && cached.TimeStamp > DateTime.Now)
                    return cached.Value;
            }

            var value = getValue();
            if (value != null)
            {
                lock (_locker)
                {
                    Cache[key] = new CacheObject(value, lifeTime);
                }
            }
            return value;
        }
    }
}
