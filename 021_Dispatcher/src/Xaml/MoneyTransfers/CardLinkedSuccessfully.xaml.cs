/*
 * Code-behind for a page that, once built, makes the shared header key
 * "payment_details_displayer_header" resolve to the card-added-success resource id.
 */
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.MoneyTransfers
{
    /// <summary>
    /// Логика взаимодействия для CardLinkedSuccessfully.xaml
    /// </summary>
    public partial class CardLinkedSuccessfully
    {
        public CardLinkedSuccessfully()
        {
            InitializeComponent();
            ClientServiceContext.OverrideUids["payment_details_displayer_header"] = (int)ResourceBindingUids.AddingCardSuccess;
        }
    }
}
