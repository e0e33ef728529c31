namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Names of the service variables the payment modules set.
    /// </summary>
    public static class ServiceParameterConsts
    {
        /// <summary>
        /// Transaction turnover reported by the validator with a stacked bill.
        /// </summary>
        public const string TrTurnover = "tr_turnover";
    }
}
