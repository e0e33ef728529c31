/*
 * Backs the page that lists orders with their products and lets the user choose which to pay.
 * Initialize parses the "orders_products" variable as JSON, maps it through AutoMapper into
 * OrderProductsViewModel items, sets the selection and display flags, and wraps the items in a
 * BindingList whose changes refresh the totals and re-query commands. Pay turns the selected
 * orders, or their single products, into client services, writes the edited list back with a
 * ContainsChangedOrdersProducts marker, and opens the multiple-services page; on the next
 * Initialize that marker keeps the stored selection instead of resetting it.
 */
using AutoMapper;
using Dispatcher.Commands;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Converters;
using Dispatcher.Helpers;
using Dispatcher.Xaml.PersonalArea.Factories;
using Interfaces.ClientService;
using Newtonsoft.Json;
using Garvifen.BusinessObjects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Validation;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.MiddlewarePages.Models
{
    public class OrdersProductsListViewModel : PageVM, IInitializableModel
    {
        private BindingList<OrderProductsViewModel> _sourceList;
        private bool _useRadioButtonToSelect;
        private string _headerMessage;

        public OrdersProductsListViewModel()
        {
            PayCommand = new RelayCommand(PayCommandExecute, PayCommandCanExecute);
            BackCommand = new RelayCommand(BackCommandExecute);
            SelectToPayCommand = new RelayCommand(SelectToPayCommandExecute);

            // The header comes from the current item's "display_data_override" entry; a value that
            // is not a string gives null.
            HeaderMessage = ClientServiceManager.CurrentItem["display_data_override"] as string;
        }

        /// <summary>
        /// Remaining amount over the selected orders: selected costs 100 and 30 with 20 already
        /// paid give 130 − 20 = 110. All totals are null while SourceList is null, and zero when
        /// nothing is selected.
        /// </summary>
        public decimal? TotalSumToPay => TotalSum - TotalPaidSum;
        public decimal? TotalSum => SourceList?.Where(o => o.IsSelected).Sum(x => x.Cost);
        public decimal? TotalPaidSum => SourceList?.Where(o => o.IsSelected).Sum(x => x.PaidAmount);
        /// <summary>
        /// Counts units rather than lines: a product with no Quantity counts as 1, so quantities 2,
        /// null and 3 give 6.
        /// </summary>
        public decimal? TotalProductsCount => SourceList?.Where(o => o.IsSelected).Sum(x => x.Products.Sum(p => p.Quantity ?? 1));
        public decimal? TotalOrdersCount => SourceList?.Count(o => o.IsSelected);

        public bool HideTotalOrdersCount { get; set; }

        public bool HideTotalSum { get; set; }

        public bool HideTotalPaidSum { get; set; }

        /// <summary>
        /// Does nothing unless the "orders_products" variable exists; otherwise it rebuilds
        /// SourceList and every flag from that JSON.
        /// </summary>
        public void Initialize()
        {
            if (Variables.HasVariable("orders_products"))
            {
                List<OrderProducts> bo = JsonConvert.DeserializeObject<List<OrderProducts>>(Variables.ValueFor<string>("orders_products"));
                var list = Mapper.Map<List<OrderProducts>, List<OrderProductsViewModel>>(bo);
                // The page is skipped when every order forbids editing here or every order is
                // marked to skip; an empty list also qualifies, since All over no items is true.
                bool skipOrdersProducts = bo != null && bo.All(o => o.ProhibitEditingOnMultipleServicesPage) || bo != null && bo.All(o => o.SkipOrdersProducts);

                // Single selection by radio button is used when any order asks for it, but never
                // on a page about to be skipped.
                UseRadioButtonToSelect = (bo?.Any(o => o.UseRadioButtonToSelect) ?? false) && !skipOrdersProducts;

                // Each total is hidden as soon as any one order asks for it.
                HideTotalOrdersCount = bo?.Any(o => o.HideTotalOrdersCount) ?? false;
                HideTotalSum = bo?.Any(o => o.HideTotalSum) ?? false;
                HideTotalPaidSum = bo?.Any(o => o.HidePaidAmount) ?? false;

                // The selection is reset only on a fresh visit; when Pay has stored an edited list
                // the marker is present and the IsSelected values read from the JSON stay as they
                // are.
                if (!ClientServiceManager.GlobalVariables.HasVariable("ContainsChangedOrdersProducts"))
                {
                    list.ForEach(
                        o =>
                        {
                            // In checkbox mode an order keeps its loaded IsSelected unless its
                            // cost is negative; in radio mode every order is cleared first. For
                            // example, costs 50 and −10 in checkbox mode leave the first as loaded
                            // and deselect the second.
                            if (!UseRadioButtonToSelect && !(o.Cost < decimal.Zero))
                            {
                                return;
                            }
                            o.IsSelected = false;
                        });

                    // Radio mode then selects the first order that allows selection; if none
                    // allows it, nothing is selected.
                    if (UseRadioButtonToSelect)
                    {
                        var item = list.FirstOrDefault(x => x.AllowSelection);

                        if (item != null)
                        {
                            item.IsSelected = true;
                        }
                    }
                }

                // The marker is consumed here, so only the visit right after Pay keeps the stored
                // selection.
                ClientServiceManager.GlobalVariables.RemoveVariable("ContainsChangedOrdersProducts");
                SourceList = new BindingList<OrderProductsViewModel>(list);
                // The setter above already refreshed once; the handler is attached here so later
                // item changes update the totals, and the explicit call repeats the refresh with
                // it in place.
                SourceList.ListChanged += SourceListOnListChanged;
                SourceListOnListChanged(null, null);

                // On a skipped page Pay runs at once with the initial selection, and the page is
                // then taken out of navigation history.
                if (skipOrdersProducts)
                {
                    Logger.Info("Пропускаємо сторінку " + UIDispatcher.CurrentPage + ", так як всі сервіси із ProhibitEditingOnMultipleServicesPage = true.");
                    PayCommandExecute(null);
                    UIDispatcher.RemovePageFromHistory("MiddlewarePages/OrdersProductsList");
                }
            }
        }

        #region Commands

        public RelayCommand PayCommand { get; set; }

        public RelayCommand BackCommand { get; set; }

        public RelayCommand SelectToPayCommand { get; set; }

        /// <summary>
        /// Replacing the list notifies bindings and refreshes the totals, while assigning the same
        /// instance does nothing; the setter does not attach ListChanged, which Initialize does
        /// itself.
        /// </summary>
        public BindingList<OrderProductsViewModel> SourceList
        {
            get { return _sourceList; }
            set
            {
                if (_sourceList == value)
                {
                    return;
                }
                _sourceList = value;
                NotifyPropertyChanged("SourceList");
                SourceListOnListChanged(null, null);
            }
        }

        public bool UseRadioButtonToSelect
        {
            get { return _useRadioButtonToSelect; }
            set
            {
                if (_useRadioButtonToSelect == value)
                {
                    return;
                }
                _useRadioButtonToSelect = value;
                NotifyPropertyChanged("UseRadioButtonToSelect");
            }
        }

        public string HeaderMessage
        {
            get { return _headerMessage; }
            set
            {
                if (_headerMessage == value)
                {
                    return;
                }
                _headerMessage = value;
                NotifyPropertyChanged("HeaderMessage");
            }
        }

        #endregion

        /// <summary>
        /// Pay is enabled only when at least one order is selected, no selected order has a
        /// negative cost and the selected total does not exceed the current item's
        /// PayMaxCategoryLimit; a null on either side of that comparison makes it false.
        /// </summary>
        private bool PayCommandCanExecute(object obj)
        {
            return SourceList?.Any(o => o.IsSelected) == true &&
                   !SourceList.Any(x => x.IsSelected && x.Cost < decimal.Zero) &&
                   TotalSum <= ClientServiceManager.CurrentItem.PayMaxCategoryLimit;
        }

        private void BackCommandExecute(object obj)
        {
            // Coming back from the counter list with neither the utilities input XML nor a stored
            // utility list, Back goes to the payment-receive page instead of the previous page.
            if (UIDispatcher.PreviousPage == "Utilities/CounterList" &&
                !ClientServiceContext.AllVariables.HasVariable("utilities_input_xml") &&
                !ClientServiceContext.AllVariables.HasVariable(typeof(List<Garvifen.BusinessObjects.Utilities.Utility>).FullName))
            {
                UIDispatcher.LoadPaymentReceivePage();
                return;
            }

            WindowCommands.LoadPreviousPage.Execute(obj);
        }

        private void SelectToPayCommandExecute(object obj)
        {
            // Acts only in radio mode: every order is cleared and the one passed as parameter is
            // selected; a parameter that is not an order leaves all of them cleared.
            if (UseRadioButtonToSelect)
            {
                SourceList.Foreach(x => x.IsSelected = false);

                var itemToSelect = obj as OrderProductsViewModel;

                if (itemToSelect != null)
                {
                    itemToSelect.IsSelected = true;
                }
            }
        }

        private void PayCommandExecute(object obj)
        {
            // A pending revalidation takes priority: its flag is removed first, so the next Pay
            // goes on to payment, and this call only starts the validation request.
            if (ClientServiceManager.CurrentItem.HasVariable(ValidationDataKey.RevalidateOrdersProducts))
            {
                ClientServiceManager.CurrentItem.Variables.RemoveVariable(ValidationDataKey.RevalidateOrdersProducts);

                RequisitesValidator.BeginValidate(new ValidationParam { RequestType = "revalidate_orders_products" });
                return;
            }

            // Orders not flagged ConvertProductsToServices become one client service each, while
            // flagged orders add one service per product; both lists are then joined.
            var clientServices = SourceList.Where(o => o.IsSelected && !o.ConvertProductsToServices)
                .Select(o => ClientServiceConverter.ConvertToClientService(o))
                .ToList();

            var clientServicesFromProducts = SourceList.Where(o => o.IsSelected && o.ConvertProductsToServices)
                .SelectMany(s => s.Products.Select(o => ClientServiceConverter.ConvertToClientService(o)))
                .ToList();

            clientServices.AddRange(clientServicesFromProducts);

            if (clientServices.Count > 0)
            {
                // A null result means a conversion failed, and payment stops with a message box.
                if (clientServices.Any(x => x == null))
                {
                    Logger.Warn("Не всі сервіси конвертовано, не можемо йти на оплату.");

                    UIDispatcher.ShowInfoMessageBox(1912, 20);

                    return;
                }
            }

            // Reached with a non-null item only if the list is empty, since nulls were rejected
            // above; with nothing selected and a valid current item the user goes straight to the
            // summary or payment page.
            if (clientServices.All(x => x == null) && ClientServiceManager.CurrentItem.IsValid)
            {
                UIDispatcher.LoadSummaryOrReceivePaymentPage();
                return;
            }

            if ((Variables.Variables.Any(x => x.Name == "orders_products")))
            {
                // The whole edited list, selection included, is written back and the marker set,
                // so returning to this page keeps the choices; each produced service also gets
                // only the selected orders as a local variable.
                Variables["orders_products"] = JsonConvert.SerializeObject(SourceList.Select(Mapper.Map<OrderProductsViewModel, OrderProducts>).ToList());
                ClientServiceManager.GlobalVariables.SetValue("ContainsChangedOrdersProducts", "1");
                var selectedOrdersProducts = JsonConvert.SerializeObject(SourceList.Where(o => o.IsSelected).Select(Mapper.Map<OrderProductsViewModel, OrderProducts>).ToList());

                foreach (var clientService in clientServices)
                {
                    if (clientService != null)
                    {
                        clientService["orders_products", VariableType.Local] = selectedOrdersProducts;
                    }
                }
            }

            // The factory returns a command delegate, which is invoked at once with the same
            // parameter.
            PayCommandsFactory.LoadMultipleServicesPageCommandExecute(clientServices)(obj);
        }

        /// <summary>
        /// Raises notifications for every total and hide flag whatever changed; sender and
        /// arguments are never read, which is why it can be called with nulls.
        /// </summary>
        private void SourceListOnListChanged(object sender, ListChangedEventArgs listChangedEventArgs)
        {
            NotifyPropertyChanged("TotalOrdersCount");
            NotifyPropertyChanged("TotalProductsCount");
            NotifyPropertyChanged("TotalPaidSum");
            NotifyPropertyChanged("TotalSum");
            NotifyPropertyChanged("TotalSumToPay");
            NotifyPropertyChanged("HideTotalOrdersCount");
            NotifyPropertyChanged("HideTotalPaidSum");
            NotifyPropertyChanged("HideTotalSum");
            // Pay's can-execute reads the selection: the list loaded or changed, it is asked again.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
