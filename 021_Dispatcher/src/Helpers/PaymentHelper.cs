using Dispatcher.Context;
using Garvifen.BusinessObjects.Payments;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Helpers
{
    public static class PaymentHelper
    {
        /// <summary>
        /// Opens the payment's service again with the payment's requisites filled in, so the
        /// client can pay it once more.
        /// </summary>
        public static void LoadService(Payment payment, bool showTimer)
        {
            var context = ModuleContext.ClientServiceContext;
            // The requisites are set before the service loads, and the context is kept, so the
            // service's first page finds them.
            if (!string.IsNullOrEmpty(payment.Properties))
            {
                foreach (var parameter in payment.GetParameterDictionary())
                    context.UserVariables[parameter.Key] = parameter.Value;
            }

            context.LoadService(payment.ServiceID, clearServiceContext: false, showTimer: showTimer);
        }
    }
}
