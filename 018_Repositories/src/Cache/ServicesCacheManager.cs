using Interfaces.Repository;

namespace Repositories.Cache
{
    /// <summary>
    /// The same cache as CacheManager in its own instance, so that clearing it after a services
    /// update leaves the general cache alone.
    /// </summary>
    public class ServicesCacheManager : CacheManager, IServicesCacheManager
    {
    }
}
