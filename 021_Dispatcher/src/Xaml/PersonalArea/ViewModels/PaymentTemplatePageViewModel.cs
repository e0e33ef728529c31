/*
 * Shows one saved payment template as an editable list of client services with a running total,
 * and lets the user pay it, drop items or delete the template. The template is read from
 * PersonalAreaSession.SelectedTemplate in the constructor, so it has to be set before this page
 * model is built. Initialize then turns the template's payment details into services, attaches the
 * list-change handler and builds PayCommand. Changes to the list recompute TotalSum through
 * ListChanged, and deleting the template clears the shared template cache before returning to the
 * main page.
 */
using System.ComponentModel;
using System.Linq;
using Dispatcher.Converters;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PersonalArea.Factories;
using Dispatcher.Xaml.PersonalArea.Helpers;
using Interfaces.ClientService;
using Network.ServiceClients.Model;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientPayment;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.PersonalArea.ViewModels
{
    /// <summary>
    /// Логіка: PaymentTemplatePageViewModel
    /// </summary> 
    public class PaymentTemplatePageViewModel : PersonalAreaBaseViewModel, IInitializableModel
    {
        private decimal _totalSum;

        public PaymentTemplatePageViewModel()
        {
            // Marks the client-service context as single-service for this page.
            ClientServiceContext.IsMultiService = false;

            DeleteItemCommand = new RelayCommand(DeleteItemFromList);
            DeleteTemplateCommand = new RelayCommand(DeleteTemplateExecute);

            // The sum-edit command comes from a factory bound to the same API client this page
            // uses.
            var commandFactory = new TemplateCommandsFactory(ApiClient);

            EditSumCommand = commandFactory.CreateUpdateTemplateSumCommand();

            Template = PersonalAreaSession.SelectedTemplate;
        }

        public ClientTemplate Template { get; set; }


        public BindingList<IClientService> SourceList { get; set; }

        public RelayCommand DeleteTemplateCommand { get; set; }

        public RelayCommand PayCommand { get; set; }

        public RelayCommand DeleteItemCommand { get; set; }

        public RelayCommand EditSumCommand { get; set; }

        /// <summary>
        /// Setting TotalSum also notifies TotalSumString, because that text is derived from
        /// TotalSum and has no setter of its own.
        /// </summary>
        public decimal TotalSum
        {
            get => _totalSum;
            set
            {
                if (value == _totalSum)
                    return;
                _totalSum = value;
                NotifyPropertyChanged("TotalSum");
                NotifyPropertyChanged("TotalSumString");
            }
        }

        /// <summary>
        /// N2 always gives two decimals using ConverterHelper.Culture, so 1234.5 shows as 1234.50
        /// with whatever group and decimal separators that culture uses.
        /// </summary>
        public string TotalSumString => TotalSum.ToString("N2", ConverterHelper.Culture);

        public void Initialize()
        {
            // Each detail is converted as a selected service with the template payment source;
            // details whose conversion returns null are left out, so the list can be shorter than
            // the template.
            var list = Template.PaymetDetailses
                .Select(payment => new
                {
                    template = payment,
                    clientService =
                        payment.ConvertToClientService(isSelected: true, paymentSource: ClientPaymentSource)
                }).Where(b => b.clientService != null).Select(b => b.clientService).ToList();

            SourceList = new BindingList<IClientService>(list);
            NotifyPropertyChanged("SourceList");
            // The handler is attached after the list is filled, so the initial items raise no
            // events and the total is computed once below.
            SourceList.ListChanged += ClientServicesOnListChanged;

            // Only items whose IsUserSelected is not false count, and a missing amount counts as
            // zero: 100.50 selected, 20 unselected and a selected item with no amount give 100.50.
            TotalSum = SourceList.Sum(
                 x =>
                 {
                     if (x.IsUserSelected == false)
                         return decimal.Zero;
                     else
                         return x.UserMoneyCash ?? 0;
                 }
                );

            // PayCommand is null until Initialize runs; the notification lets bindings pick up the
            // new command.
            PayCommand = PayCommandsFactory.CreatePayCommand(SourceList, RequisitesValidator);
            NotifyPropertyChanged("PayCommand");
        }

        /// <summary>
        /// BindingList raises ListChanged on additions and removals, and on edits of items that
        /// report property changes, so the total follows both deletions and sum edits.
        /// </summary>
        private void ClientServicesOnListChanged(object sender, ListChangedEventArgs listChangedEventArgs)
        {
            TotalSum = SourceList.Sum(
                 x =>
                 {
                     if (x.IsUserSelected == false)
                         return decimal.Zero;
                     else
                         return x.UserMoneyCash ?? 0;
                 }
                );
        }

        private void DeleteItemFromList(object o)
        {
            // Arguments that are not client services are ignored.
            if (o is IClientService)
            {
                var payment = o as IClientService;
                SourceList.Remove(payment);
            }
        }

        private void DeleteTemplateExecute(object o)
        {
            WrapToLoadingWindow(
                longTermFunc: () =>
                {
                    // The whole template is deleted on the server by its id, whatever item was
                    // passed in.
                    return ApiClient.DeletePaymentTemplate(new PaymentTemplateIdRequest
                    {
                        PaymentTemplateId = Template.ClientTemplateId
                    });
                },
                completeCallback: () =>
                {
                    DeleteItemFromList(o);
                    // Clearing the cache makes the next read of the template list load it again,
                    // so the deleted template no longer shows up.
                    PaymentTemplateCache.Clear();
                    UIDispatcher.LoadPage(PersonalAreaPages.MainPage, false, false, true, null, null, true);
                });
        }
    }

}
