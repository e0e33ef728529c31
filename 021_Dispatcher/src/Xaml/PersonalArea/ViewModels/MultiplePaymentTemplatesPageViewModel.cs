/*
 * Shows the client's multiple-payment templates and lets the client open one or go to the template
 * name page. Initialize copies the cache entry for the session token into a bindable list. It
 * raises the change notification itself because the auto-property setter does not.
 */
using System.ComponentModel;
using System.Linq;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PersonalArea.Helpers;
using Garvifen.BusinessObjects.Client;

namespace Dispatcher.Xaml.PersonalArea.ViewModels
{
    public class MultiplePaymentTemplatesPageViewModel : PersonalAreaBaseViewModel, IInitializableModel
    {
        public MultiplePaymentTemplatesPageViewModel()
        {
            OpenPaymentTemplatePage = new RelayCommand(Execute);
            OpenPaymentTemplateNamePage =
                new RelayCommand(o => UIDispatcher.LoadPage(PersonalAreaPages.PaymentTemplateNamePage));
        }

        #region Implementation of IInitializableModel

        public BindingList<ClientTemplate> PaymentMultipleTemplatesSource { get; set; }

        public RelayCommand OpenPaymentTemplatePage { get; set; }

        public RelayCommand OpenPaymentTemplateNamePage { get; set; }

        public void Initialize()
        {
            var paymentMultipleTemplatesSource = PaymentMultipleTemplateCache.GetValue(PersonalAreaSession.Token)
                .ToList();

            PaymentMultipleTemplatesSource = new BindingList<ClientTemplate>(paymentMultipleTemplatesSource);
            NotifyPropertyChanged(nameof(PaymentMultipleTemplatesSource));
        }

        #endregion

        private void Execute(object obj)
        {
            // The picked template reaches the next page through the session. A parameter that is
            // not a ClientTemplate stores null, and the template page still loads.
            PersonalAreaSession.SelectedTemplate = obj as ClientTemplate;
            UIDispatcher.LoadPage(PersonalAreaPages.PaymentTemplatePage);
        }
    }
}
