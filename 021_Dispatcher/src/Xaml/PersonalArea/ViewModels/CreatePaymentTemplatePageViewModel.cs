using System.Collections.Generic;
using System.Linq;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PersonalArea.Helpers;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientPayment;
using Interfaces.ClientService;

namespace Dispatcher.Xaml.PersonalArea.ViewModels
{
    /// <summary>
    /// A new payment template. While the page is open the context is in template mode, so a
    /// service added from the catalog comes back here after its validation
    /// (UIDispatcher.LoadMultipleServicesValidationPage); Save sends the services to the server.
    /// </summary>
    public class CreatePaymentTemplatePageViewModel : PersonalAreaBaseViewModel, IInitializableModel
    {
        public CreatePaymentTemplatePageViewModel()
        {
            SaveCommand = new RelayCommand(SaveExecute, o => ClientServices.Any());
        }

        /// <summary>
        /// The name given on the template name page; a template started from the templates list
        /// has none and takes the name of its first service.
        /// </summary>
        public string TemplateName => PersonalAreaSession.TemplateName;

        public IEnumerable<IClientService> ClientServices => ClientServiceManager.ClientServices;

        public RelayCommand SaveCommand { get; }

        public void Initialize()
        {
            ClientServiceContext.IsAddTemplate = true;
            NotifyPropertyChanged(nameof(TemplateName));
            NotifyPropertyChanged(nameof(ClientServices));
        }

        private void SaveExecute(object o)
        {
            var services = ClientServices.ToList();
            var request = new CreatePaymentTemplateRequest
            {
                Name = TemplateName ?? services.First().Service?.Name,
                PaymentDetails = services.Select(s => new PaymentTemplateDetails
                {
                    ServiceId = s.ServiceId,
                    Amount = s.UserMoneyCash ?? 0,
                    Data = s.PropsStr
                }).ToList()
            };

            WrapToLoadingWindow(() => ApiClient.CreatePaymentTemplate(request), result =>
            {
                if (result == null || result.Error)
                {
                    UIDispatcher.ShowTextMessageBox(KioskApiErrorHandler.GetApiErrorMessageUid(result?.ErrorInfo));
                    return;
                }

                // The lists are read again from the server next time they are opened.
                ClientServiceContext.IsAddTemplate = false;
                ClientServiceManager.Clear();
                PersonalAreaSession.TemplateName = null;
                PaymentTemplateCache.Clear();
                PaymentMultipleTemplateCache.Clear();
                UIDispatcher.LoadPage(PersonalAreaPages.MainPage);
            });
        }
    }
}
