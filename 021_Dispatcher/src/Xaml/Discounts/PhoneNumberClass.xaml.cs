namespace Dispatcher.Xaml.Discounts
{
    using Dispatcher.Controls;

    /// <summary>
    /// The phone number the discount is given for, shown after the discount's validation; Next goes
    /// on to the payment.
    /// </summary>
    public partial class PhoneNumberClass : Page
    {
        public PhoneNumberClass()
        {
            InitializeComponent();
        }
    }
}
