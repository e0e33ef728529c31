using Interfaces.DB;
using Utilities;

namespace AdvertisementMonitor
{
    /// <summary>
    /// The modules the advertisement monitor reads from.
    /// </summary>
    internal static class ModuleHelper
    {
        /// <summary>
        /// The play list and the news, kept in the kiosk's database.
        /// </summary>
        public static IDBAdvertisementManager AdvertisementManager => DependencyManager.Resolve<IDBAdvertisementManager>();
    }
}
