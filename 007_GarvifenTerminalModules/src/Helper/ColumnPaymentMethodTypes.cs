namespace Garvifen.Terminal.Modules.Helper
{
    /// <summary>
    /// Columns of table PAYMENT_METHOD_TYPES.
    /// </summary>
    internal static class ColumnPaymentMethodTypes
    {
        /// <summary>
        /// These strings are the column names used as given, so each must match the table's schema
        /// exactly.
        /// </summary>
        public const string PayMethodId = "pay_method_id";

        public const string PayMethodTypeId = "pay_method_type_id";

        public const string IsPaymentMethodVerified = "is_payment_method_verified";
    }
}
