namespace Dispatcher.Xaml.PersonalArea.Helpers
{
    /// <summary>
    /// Names of the personal area screens, as UIDispatcher.LoadPage takes them (folder/page).
    /// </summary>
    public static class PersonalAreaPages
    {
        /// <summary>
        /// Each value is the page's folder and name as LoadPage takes it. The compiler does not
        /// check these strings, so renaming a page means changing its string here.
        /// </summary>
        public const string LoginPage = "PersonalArea/LoginPage";
        public const string MainPage = "PersonalArea/MainPage";
        public const string EditProfilePage = "PersonalArea/EditProfilePage";
        public const string CreatePaymentPage = "PersonalArea/CreatePaymentPage";
        public const string CreatePaymentTemplatePage = "PersonalArea/CreatePaymentTemplatePage";
        public const string PaymentTemplatesPage = "PersonalArea/PaymentTemplatesPage";
        public const string MultiplePaymentTemplatesPage = "PersonalArea/MultiplePaymentTemplatesPage";
        public const string PaymentTemplatePage = "PersonalArea/PaymentTemplatePage";
        public const string PaymentTemplateNamePage = "PersonalArea/PaymentTemplateNamePage";
        public const string PaymentHistorySelectPage = "PersonalArea/PaymentHistorySelectPage";
        public const string PaymentHistoryPage = "PersonalArea/PaymentHistoryPage";
        public const string PaymentStatusEnterPage = "PersonalArea/PaymentStatusEnterPage";
        public const string KoshikSelectPage = "PersonalArea/KoshikSelectPage";
        public const string KoshikCodesPage = "PersonalArea/KoshikCodesPage";
        public const string KoshikPaidCodesPage = "PersonalArea/KoshikPaidCodesPage";
    }
}
