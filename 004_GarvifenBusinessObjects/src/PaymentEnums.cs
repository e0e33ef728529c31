namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Enumerations of the payment pages.
    /// </summary>
    public static class PaymentEnums
    {
        /// <summary>
        /// Page areas (Page.PageArea): pages of one area are handled together in the page
        /// history. The names are the area strings.
        /// </summary>
        public enum PageAreaTypes
        {
            Common,
            Verification,
            FullNameConfirm
        }
    }
}
