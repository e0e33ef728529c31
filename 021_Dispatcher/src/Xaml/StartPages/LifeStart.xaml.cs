using System.Windows;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.StartPages
{
    public partial class LifeStart
    {
        /// <summary>
        /// Start page of the Life skin (its StartPage): a touch anywhere, the card-dispenser button
        /// too, opens the services page.
        /// </summary>
        public LifeStart()
        {
            InitializeComponent();
        }

        private void StartTap(object sender, RoutedEventArgs e)
        {
            UIDispatcher.LoadServicesPage();
        }
    }
}
