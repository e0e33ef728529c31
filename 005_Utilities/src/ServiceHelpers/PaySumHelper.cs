using Interfaces.ClientService;

namespace Utilities.ServiceHelpers
{
    /// <summary>
    /// Sets a service's pay sum that comes from outside its amount page (a scanned code, a sum
    /// kept until the client is verified).
    /// </summary>
    public static class PaySumHelper
    {
        /// <summary>
        /// True when the sum lies within the service's limits. limitExceeded tells that the sum
        /// is above the service's maximum (the caller may offer verification); a sum below the
        /// minimum, or none, is refused without it.
        /// </summary>
        public static bool CanSetUserMoneyInput(this IClientService service, decimal? sum, out bool limitExceeded)
        {
            limitExceeded = sum.HasValue && sum.Value > service.PayMax;
            return sum.HasValue && sum.Value >= service.PayMin && !limitExceeded;
        }

        public static void SetPaySum(this IClientService service, decimal? sum)
        {
            service.UserMoneyInput = sum;
        }
    }
}
