using System.Collections.Generic;
using System.Linq;
using Interfaces.ClientService;

namespace Utilities.ExtensionHelpers
{
    public static class ClientServicesExtensions
    {
        /// <summary>
        /// The kiosk locks held by the services (each KioskLockId that is set, once): the locks a
        /// non-cash payment of these services pays.
        /// </summary>
        public static List<long> GetKioskLockNcps(this IEnumerable<IClientService> clientServices)
        {
            return clientServices
                .Where(cs => cs.KioskLockId != 0)
                .Select(cs => cs.KioskLockId)
                .Distinct()
                .ToList();
        }
    }
}
