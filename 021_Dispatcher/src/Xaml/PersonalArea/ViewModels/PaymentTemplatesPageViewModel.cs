/*
 * Lists the client's saved single-payment templates, newest first, and lets the user open, create,
 * pay, edit or delete them. Initialize clears ClientServiceManager, builds PaymentTemplatesSource
 * from PaymentTemplateCache for the session token, and creates PayCommand over the services of
 * those items. Opening an item stores its cached parent template in
 * PersonalAreaSession.SelectedTemplate, which the single template page reads when it is built.
 * Deleting an item removes it on the server, clears the cache and returns to the main page.
 */
using System.Collections.Generic;
using System.Linq;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Containers;
using Dispatcher.Converters;
using Dispatcher.Handlers;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PersonalArea.Factories;
using Dispatcher.Xaml.PersonalArea.Helpers;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientPayment;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPayment;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPaymentTemplate;
using Garvifen.BusinessObjects.KioskApi.Data;
using Garvifen.BusinessObjects.Payments;

namespace Dispatcher.Xaml.PersonalArea.ViewModels
{
    /// <summary>
    /// Логіка: PaymentTemplatesPageViewModel
    /// </summary> 
    public class PaymentTemplatesPageViewModel : PersonalAreaBaseViewModel, IInitializableModel
    {
        public PaymentTemplatesPageViewModel()
        {
            // Marks the client-service context as single-service, as the single template page also
            // does.
            ClientServiceContext.IsMultiService = false;

            OpenPaymentTemplatePage = new RelayCommand(OpenPaymentTemplatePageExecute);
            OpenCreatePaymentTemplatePage = new RelayCommand((o) =>
            {
                UIDispatcher.LoadPage(PersonalAreaPages.CreatePaymentTemplatePage, false, false, true, null, null, true);
            });

            DeleteTemplateCommand = new RelayCommand(DeleteTemplateExecute);

            var commandFactory = new TemplateCommandsFactory(ApiClient);

            EditItemTemplateSumCommand = commandFactory.CreateUpdateTemplateSumCommand();
        }

        /// <summary>
        /// Reads the cached templates for the current token, sorted by RegDate descending. Single
        /// requires each template to hold exactly one payment detail and throws otherwise. Each
        /// detail is converted as an unselected service, and null conversions are dropped. The
        /// wrapper's ClientTemplate holds that detail itself, not its parent template.
        /// </summary>
        private List<ClientTemplateWithClientService> LoadServices()
        {
            return PaymentTemplateCache.
                GetValue(PersonalAreaSession.Token).OrderByDescending(p => p.RegDate).
                Select(template => new
                {
                    template,
                    serviceInfo =
                        template.PaymetDetailses.Single().ConvertToClientService(isSelected:false, paymentSource: ClientPaymentSource)
                }).Where(b => b.serviceInfo != null).
                Select(b => new ClientTemplateWithClientService { ClientTemplate = b.template.PaymetDetailses.Single(), ServiceInfo = b.serviceInfo }).ToList();
        }

        public List<ClientTemplateWithClientService> PaymentTemplatesSource { get; set; }

        public RelayCommand PayCommand { get; set; }

        public RelayCommand DeleteTemplateCommand { get; set; }

        public RelayCommand EditItemTemplateSumCommand { get; set; }

        public RelayCommand OpenPaymentTemplatePage { get; set; }

        public RelayCommand OpenCreatePaymentTemplatePage { get; set; }

        public void Initialize()
        {
            // ClientServiceManager is cleared before the services for this page are built.
            ClientServiceManager.Clear();

            PaymentTemplatesSource = LoadServices();

            NotifyPropertyChanged("PaymentTemplatesSource");

            // ToList passes a separate list of services, so later removals from
            // PaymentTemplatesSource do not change what PayCommand was given.
            PayCommand = PayCommandsFactory.CreatePayCommand(
                 PaymentTemplatesSource.Select((pts) => pts.ServiceInfo).ToList(),
                 RequisitesValidator
            );

            NotifyPropertyChanged("PayCommand");
        }

        private void OpenPaymentTemplatePageExecute(object obj)
        {
            // The clicked item is also kept under the PaymentTemplatePage key in Variables.
            Variables["PaymentTemplatePage"] = obj;
            // The template page reads the template from the session.
            var detail = (obj as ClientTemplateWithClientService)?.ClientTemplate;
            // The parent is the first cached template whose details contain the clicked detail. A
            // non-wrapper argument or no match leaves SelectedTemplate null.
            PersonalAreaSession.SelectedTemplate = PaymentTemplateCache.GetValue(PersonalAreaSession.Token)
                .FirstOrDefault(t => t.PaymetDetailses.Contains(detail));

            UIDispatcher.LoadPage(PersonalAreaPages.PaymentTemplatePage, false, false, true, null, null, true);
        }

        private void DeleteTemplateExecute(object o)
        {
            // Only wrapper items are handled; any other argument does nothing.
            if (o is ClientTemplateWithClientService)
            {
                var template = o as ClientTemplateWithClientService;
                WrapToLoadingWindow(
                    longTermFunc: () =>
                    {
                        return ApiClient.DeletePaymentTemplate(new PaymentTemplateIdRequest
                        {
                            PaymentTemplateId = template.ClientTemplate.ClientTemplateId
                        });
                    },
                    completeCallback: () =>
                    {
                        // The local removal is followed by clearing the cache, so the next visit
                        // reloads the list from the server.
                        PaymentTemplatesSource.Remove(template);
                        PaymentTemplateCache.Clear();
                        UIDispatcher.LoadPage(PersonalAreaPages.MainPage, false, false, true, null, null, true);
                    });
            }
        }


    }

}
