using Dispatcher.Context;

namespace Dispatcher.Helpers.Common
{
    /// <summary>
    /// Payment facts that views read through x:Static.
    /// </summary>
    public static class Payment
    {
        /// <summary>
        /// True when the kiosk pays several services only one by one, not as a batch (the
        /// DisablePaymentBatch kiosk property), so the batch choice is disabled and hidden.
        /// </summary>
        public static bool MixedPayments => ServiceContext.ServicesContext.DisablePaymentBatch;
    }
}
