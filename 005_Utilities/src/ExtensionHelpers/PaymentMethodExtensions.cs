using Interfaces.ClientService;

namespace Utilities.ExtensionHelpers
{
    public static class PaymentMethodExtensions
    {
        /// <summary>
        /// The type (PaymentMethodTypes id) of a payment method, as the payment method type
        /// provider knows it; null when it does not.
        /// </summary>
        public static int? PayMethodType(this int payMethodId)
        {
            return DependencyManager.Resolve<IPaymentMethodTypeProvider>()?.GetPaymentMethodType(payMethodId)?.PayMethodTypeId;
        }

        /// <summary>
        /// The type of a payment method, as the payment method type provider knows it; Cash when
        /// it does not.
        /// </summary>
        public static Garvifen.BusinessObjects.Payments.PaymentMethodTypes Type(this Garvifen.BusinessObjects.Payments.PaymentMethod method)
        {
            return (Garvifen.BusinessObjects.Payments.PaymentMethodTypes)(((int)method).PayMethodType() ?? (int)Garvifen.BusinessObjects.Payments.PaymentMethodTypes.Cash);
        }
    }
}
