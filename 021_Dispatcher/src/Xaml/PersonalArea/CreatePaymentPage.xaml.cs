using System.Windows;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Buttons;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.PersonalArea
{
    /// <summary>
    /// A new payment from the personal area: the client picks the service in the catalog of the
    /// multiple services context and its page opens.
    /// </summary>
    public partial class CreatePaymentPage : Page
    {
        public CreatePaymentPage()
        {
            InitializeComponent();
            AddHandler(BaseControl.ClickedEvent, new RoutedEventHandler(ServiceButtonClicked));
        }

        private static void ServiceButtonClicked(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is ServiceButton button)
            {
                UIDispatcher.ShowService(button, true);
            }
        }
    }
}
