/*
 * Describes a keyed cache where every getter takes a key, a factory that builds the value, and a
 * lifetime defaulting to 720.
 */
using System;
using System.Collections.Generic;

namespace Interfaces.Repository
{
    public interface ICacheManager
    {
        Dictionary<string, CacheObject> Cache { get; set; }

        /// <summary>
        /// The getters differ only by constraint: reference type, value type, or nullable value
        /// type. C# cannot overload on constraints alone, so each needs its own name.
        /// </summary>
        TCache GetCache<TCache>(string key, Func<TCache> getValue, int lifeTime = 720) where TCache : class;
        TCache GetCacheValue<TCache>(string key, Func<TCache> getValue, int lifeTime = 720) where TCache : struct;
        TCache? GetCacheNullableValue<TCache>(string key, Func<TCache?> getValue, int lifeTime = 720) where TCache : struct;

        void ClearCache();
    }
}
