namespace Garvifen.BusinessObjects.NonCashPayments
{
    /// <summary>
    /// Financial-monitoring limit of a common category of services, sent with a validation answer.
    /// </summary>
    public class FinMonValidateArgs
    {
        public int CommonCategoryId { get; set; }

        public decimal PayMaxForCommonCatrgory { get; set; }

        public int? FMPaymentsCount { get; set; }
    }
}
