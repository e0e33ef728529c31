using System;

namespace Interfaces.Repository
{
    /// <summary>
    /// The cache of service and button look-ups, kept apart from the general cache so it can be
    /// cleared when the services are updated. expirationTimeout is in minutes. As in
    /// ICacheManager, one getter each for reference, value and nullable value types.
    /// </summary>
    public interface IServicesCacheManager
    {
        TCache GetCache<TCache>(string key, Func<TCache> getValue, int expirationTimeout = 720) where TCache : class;

        TCache GetCacheValue<TCache>(string key, Func<TCache> getValue, int expirationTimeout = 720) where TCache : struct;

        TCache? GetCacheNullableValue<TCache>(string key, Func<TCache?> getValue, int expirationTimeout = 720) where TCache : struct;

        void ClearCache();
    }
}
