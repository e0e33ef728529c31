namespace Garvifen.BusinessObjects.Templates
{
    /// <summary>
    /// A saved payment template from the "templatelist" variable: either predefined (tied to a
    /// service) or a set of universal-payment requisites.
    /// </summary>
    public class PaymentTemplate
    {
        public long Id { get; set; }
        public bool IsPredefined { get; set; }
        public int? ServiceId { get; set; }
        public string PayerName { get; set; }
        public string RecipientName { get; set; }
        public string RecipientOkpo { get; set; }
        public string AccountNumber { get; set; }
        public string BankMfo { get; set; }
        public string TranDest { get; set; }
    }
}
