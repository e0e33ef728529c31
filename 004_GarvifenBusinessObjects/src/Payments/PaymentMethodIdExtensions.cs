namespace Garvifen.BusinessObjects.Payments
{
    /// <summary>
    /// Идентификаторы способов оплаты.
    /// </summary>
    public static class PaymentMethodIdExtensions
    {
        public static int GetId(this PaymentMethod method)
        {
            return (int)method;
        }

        public static bool IsEqual(this PaymentMethod method, int? payMethodId)
        {
            return payMethodId.HasValue && method.GetId() == payMethodId.Value;
        }

        /// <summary>
        /// The payment method with the given id (an id outside the enum keeps its number).
        /// </summary>
        public static PaymentMethod GetPayMethodById(this int payMethodId)
        {
            return (PaymentMethod)payMethodId;
        }
    }
}
