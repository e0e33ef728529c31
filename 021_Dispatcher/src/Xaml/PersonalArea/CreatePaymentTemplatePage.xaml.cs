using System.Windows;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Buttons;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PersonalArea.ViewModels;

namespace Dispatcher.Xaml.PersonalArea
{
    /// <summary>
    /// A new payment template: the client adds services from the catalog (each one is filled in
    /// and validated, then the flow comes back here) and saves them under the template name.
    /// </summary>
    public partial class CreatePaymentTemplatePage : Page
    {
        public CreatePaymentTemplatePage()
        {
            InitializeComponent();
            AddHandler(BaseControl.ClickedEvent, new RoutedEventHandler(ServiceButtonClicked));
            var viewModel = new CreatePaymentTemplatePageViewModel();
            InitializeOnLoad = viewModel;
            DataContext = viewModel;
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
