/*
 * Extension methods that pick which id identifies a client-service payment, preferring
 * KioskLockId, then PayId, and a nonzero ParentPayId for the main payment.
 */
using Interfaces.ClientService;
using Interfaces.Modules;
using Interfaces.RequisitesValidation;
using Utilities;

namespace PaymentModules
{
    public static class Extensions
    {
        public static long GetPayId(this IClientService clientService)
        {
            // Example: KioskLockId 0 and PayId 0 give 0, which triggers SetNewKioskLock;
            // KioskLockId is then re-read, so any lock set by that call is returned.
            var kioskLockId = clientService.KioskLockId != 0 ? clientService.KioskLockId : clientService.PayId;

            if (kioskLockId <= 0)
                DependencyManager.Resolve<IRequisitesValidator>().SetNewKioskLock(clientService);
        
            if (clientService.KioskLockId == 0)
                return clientService.PayId;

            return clientService.KioskLockId;
        }

        /// <summary>
        /// Використовувати тільки в колбеках платіжних мудулів. В пошуку або чеці не використовувати
        /// </summary>
        public static long GetPayIdOrKioskLockId(this IClientService clientService)
        {
            if (clientService.KioskLockId == 0)
                return clientService.PayId;
           
            return clientService.KioskLockId;
        }

        /// <summary>
        /// A nonzero ParentPayId wins; otherwise GetPayId is used, which may request a new kiosk
        /// lock.
        /// </summary>
        public static long GetMainPayId(this IClientService clientService)
        {
            if (clientService.ParentPayId == 0)
                return clientService.GetPayId();
            else
                return clientService.ParentPayId;
        }
    }
}
