namespace Dispatcher.Xaml.Accounts
{
    using Dispatcher.Controls;

    /// <summary>
    /// Account number entry page of an account service: the number, the agreement and Next come
    /// from its CredentialsEnterVM (made anew on each visit, so it takes up the number already held).
    /// </summary>
    public partial class CredentialsEnterClass : Page
    {
        public CredentialsEnterClass()
        {
            InitializeComponent();
            DataContext = new CredentialsEnterVM();

            // The account input takes the service's settings for it, as BNK/UserEnter's IBAN does;
            // its complete mask is what makes IsComplete, and so Next, follow the typed number.
            var serviceId = ClientServiceContext.CurrentServiceID;
            AccountID.DisplayPattern = ServiceDictionary.GetValue<string>(serviceId, "AccountID", "DisplayPattern");
            AccountID.FullMask = ServiceDictionary.GetValue<string>(serviceId, "AccountID", "FullMask");
            AccountID.CompleteMask = ServiceDictionary.GetValue<string>(serviceId, "AccountID", "CompleteMask");
            AccountID.ProcessMask = ServiceDictionary.GetValue<string>(serviceId, "AccountID", "ProcessMask");
        }
    }
}
