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
        }
    }
}
