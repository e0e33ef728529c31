/*
 * Shows the client's past payments grouped by calendar month, newest month first, and lets the
 * client select some and pay them again. Initialize builds MonthlyPayment groups from the payments
 * cache entry for the session token. The pay command puts each selected service into
 * ModuleContext.ClientServiceManager and then starts requisites validation. It is enabled only
 * while at least one payment is selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dispatcher.BusinessObjects.ServiceCategories;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Converters;
using Dispatcher.Xaml.PersonalArea.Factories;
using Dispatcher.Xaml.PersonalArea.Helpers;
using Interfaces.ClientService;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.Payments;

namespace Dispatcher.Xaml.PersonalArea.ViewModels
{
    public class PaymentHistoryPageViewModel: PersonalAreaBaseViewModel, IInitializableModel
    {
        public PaymentHistoryPageViewModel()
        {
            // The client service manager is emptied when this view model is constructed, before
            // Initialize runs.
            PageVM.ClientServiceManager.Clear();
            this.PayCommand = new RelayCommand(this.PayCommandExecute, this.PayCommandCanExecute);
            
            var commandFactory = new TemplateCommandsFactory(ApiClient);
            this.EditSumCommand = commandFactory.CreateUpdateTemplateSumCommand();
        }

        public BindingList<MonthlyPayment> SourceList { get; set; }
        public RelayCommand PayCommand { get; set; }

        public RelayCommand EditSumCommand { get; set; }

        public void Initialize()
        {
            var services = LoadServices(PaymentsCache.GetValue(PersonalAreaSession.Token));
            
            this.SourceList = new BindingList<MonthlyPayment>(services);
            this.NotifyPropertyChanged(nameof(this.SourceList));
        }
        
        private List<MonthlyPayment> LoadServices(IEnumerable<ClientPaymentDetail> template)
        {
            var list = new List<MonthlyPayment>();
            // ToLookup keeps groups in order of first appearance, so the descending sort on Period
            // at the end is what orders the months.
            var group = GroupByMonth(template);

            foreach (var g in group)
            {
                var oneMonthPayments = new MonthlyPayment
                {
                    Period = g.Key,
                };
                foreach (var p in g)
                {
                    // Payments whose service the service manager does not know are skipped, as are
                    // those whose conversion returns null.
                    if (Context.DBContext.ServiceManager.GetServiceInfo(p.ServId) == null)
                        continue;

                    var payment = p.ConvertToClientService(false, PaymentSource.NewWebSite);
 
                    if (payment != null)
                    {
                        oneMonthPayments.Payments.Add(payment);
                    }
                }

                // A month left with no payments is not added to the list.
                if (oneMonthPayments.Payments.Any())
                {
                    list.Add(oneMonthPayments);
                }
            }

            return list.OrderByDescending(x => x.Period).ToList();
        }

        private static ILookup<DateTime, ClientPaymentDetail> GroupByMonth(IEnumerable<ClientPaymentDetail> payments)
        {
            return payments.ToLookup(GetKey);
        }

        private static DateTime GetKey(ClientPaymentDetail paymentDetail)
        {
            // A payment at 14:30 on day 17 of month 5 gets the key for day 1 of month 5 of the
            // same year at midnight, so all of one month's payments share a key.
            return new DateTime(paymentDetail.RegDate.Year, paymentDetail.RegDate.Month, 1);
        }

        private void PayCommandExecute(object obj)
        {
            // Selections from every month are snapshotted with ToList before any is added to the
            // manager.
            foreach (var clientService in SourceList.SelectMany(x => x.Payments.Where(p => p.IsUserSelected)).ToList())
            {
                ModuleContext.ClientServiceManager.AddVariable(clientService);
            }

            RequisitesValidator.BeginValidate();
        }

        private bool PayCommandCanExecute(object obj)
        {
            // True when any month holds at least one selected payment.
            return SourceList.Any(x => x.Payments.Any(p => p.IsUserSelected));
        }
    }
}
