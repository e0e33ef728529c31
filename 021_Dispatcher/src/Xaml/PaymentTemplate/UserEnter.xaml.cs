/*
 * Lets the user fill in a payment template's requisites and moves on to validation. The Next
 * command may first send the user to an amount entry page, then runs a validation command that
 * depends on whether a "payment_template" variable exists. Back follows the same variable: it
 * removes it and returns to the previous page, or leaves the service. The commission processor and
 * fixed-price flag are reset whenever the entered amount changes. Autocomplete works by a round
 * trip: starting input queues a validation request, and its reply opens a suggestion keyboard. A
 * barcode read can advance the page by itself.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.Containers;
using Dispatcher.Controls.Helpers;
using Dispatcher.Controls.Primitive;
using Dispatcher.Controls.Inputs;
using Dispatcher.Helpers;
using Interfaces.BarcodeReader.Events;
using Interfaces.UI.Interfaces;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.Commissions;
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Dispatcher.Commands;
using Garvifen.BusinessObjects.Validation;
using Utilities;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls;
using System.Windows.Controls;
using Newtonsoft.Json;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.PaymentTemplate
{
    /// <summary>
    /// Логика взаимодействия для UserEnter.xaml
    /// </summary>
    public partial class UserEnter
    {
        private ICommand _nextCommand;
        /// <summary>
        /// Created once on first access; the Next button is enabled only while CanExecuteNext
        /// returns true.
        /// </summary>
        public ICommand NextCommand { get { return _nextCommand ?? (_nextCommand = new RelayCommand(ExecuteNext, CanExecuteNext)); } }

        private ICommand _backCommand;
        public ICommand BackCommand { get { return _backCommand ?? (_backCommand = new RelayCommand(ExecuteBack)); } }

        private void ExecuteNext(object o)
        {
            // The "RequiresAmount" service parameter defaults to true when absent. A service with
            // a real fixed price never asks for an amount.
            if (ServiceParametersProvider.GetValue("RequiresAmount", true) && !ClientService.IsFixedPriceReal)
            {
                // The amount page is skipped only when a barcode was read and the PaySum variable
                // holds a non-null value. For example, typed requisites with no barcode always
                // open the amount page first.
                if (!IsBarcodeReaded || !IsBarcodeReaded || !ClientService.HasNotNullVariable(ValidationDataKey.PaySum))
                {
                    // The callback ignores its argument and passes true as the command parameter,
                    // so FixedPriceValidate receives true rather than the original parameter.
                    UIDispatcher.LoadServiceAmountEnterPage(ob => ExecuteNextInternal(true), null, false);
                    return;
                }
            }

            ExecuteNextInternal(o);
        }

        private void ExecuteBack(object o)
        {
            // Removing the variable before going back means a later Next takes the
            // FixedPriceValidate branch instead of Validate.
            if (ClientService.Variables.HasVariable("payment_template"))
            {
                ClientService.Variables.RemoveVariable("payment_template");
                WindowCommands.LoadPreviousPage.Execute(null);
            }
            else
                WindowCommands.ReturnFromService.Execute(null);
        }

        private void ExecuteNextInternal(object o)
        {
            // Validate is run without a parameter, while FixedPriceValidate receives the parameter
            // passed to Next.
            if (ClientService.Variables.HasVariable("payment_template"))
                WindowCommands.Validate.Execute(null);
            else
                WindowCommands.FixedPriceValidate.Execute(o);
        }

        private bool CanExecuteNext(object o)
        {
            // Next needs both the template container to be complete and the processing agreement
            // to be accepted.
            return PaymentTemplateContainer.IsComplete && ProcessingAgreement.IsAgreed;
        }

        public UserEnter()
        {
            InitializeComponent();
            BackButton.Command = BackCommand;
            NextButton.Command = NextCommand;
        }

        protected override void OnInitialized(EventArgs e)
        {
            // The commission processor is chosen from the current amount before the model is
            // bound.
            EnsureCorrectCommissionProcessor();
            base.OnInitialized(e);

            var model = VariableCachedData.ModelFor<PaymentTemplateVM>();
            DataContext = model;

            // Both handlers are removed again in OnPageUnloaded.
            AddHandler(ClearAllButton.ClearedEvent, new RoutedEventHandler(SumClearedTarget));
            AddHandler(ExtTextBox.InputStartedEvent, new RoutedEventHandler(InputStarted));

            foreach (var source in model.ParameterSource)
            {
                // Each parameter becomes a display requisite. Its Name is the localized UID when
                // one is found, or the raw parameter name otherwise, and IsUid records which of
                // the two was used.
                var dispParam = new ServiceDisplayRequisite { Value = source.ParamName };
                var uid = TerminalParameterLocalizer.GetParameterUid(source.ParamName);
                dispParam.Name = uid == null ? source.ParamName : uid.ToString();
                dispParam.IsUid = uid != null;

                DisplayRequisites.Add(dispParam);
            }
        }

        protected override void OnPageUnloaded()
        {
            base.OnPageUnloaded();
            // A new delegate with the same target and method equals the registered one, so this
            // removes the handler added in OnInitialized.
            RemoveHandler(ClearAllButton.ClearedEvent, new RoutedEventHandler(SumClearedTarget));
            RemoveHandler(ExtTextBox.InputStartedEvent, new RoutedEventHandler(InputStarted));
        }

        private void EnsureCorrectCommissionProcessor()
        {
            // An amount typed by the user selects the VAT processor and marks the price as fixed.
            // With no typed amount, the standard processor is used and the price is not fixed.
            if (ClientServiceManager.CurrentItem.UserMoneyInput != null)
            {
                ClientServiceManager.CurrentItem.CommissionProcessor = new CommissionProcessorVat();
                ClientServiceManager.CurrentItem.IsFixedPrice = true;
            }
            else
            {
                ClientServiceManager.CurrentItem.CommissionProcessor = new CommissionProcessorStandart();
                ClientServiceManager.CurrentItem.IsFixedPrice = false;
            }
        }

        private void InputStarted(object sender, RoutedEventArgs routedEventArgs)
        {
            var e = routedEventArgs.OriginalSource as ExtTextBox;
            // Only text boxes using the Dependent keyboard trigger autocomplete; other inputs are
            // ignored.
            if (e != null)
                if (e.InputType == KeyboardType.Dependent)
                {
                    // The field name is stored so that ValidationComplete can find the same
                    // control once the asynchronous reply arrives.
                    UserVariables["auto_complete_param_name"] = e.Name;
                    RequisitesValidator.BeginValidate(new ValidationParam("GetAutoCompleteValues"));
                }
        }

        private void SumClearedTarget(object sender, RoutedEventArgs routedEventArgs)
        {
            ClientServiceManager.CurrentItem.UserMoneyCash = null;
            ClientServiceManager.CurrentItem.UserMoneyInput = null;
            // Both amounts are cleared first, so this call always falls to the standard processor
            // branch.
            EnsureCorrectCommissionProcessor();
        }

        protected override void ValidationComplete(ValidationParam parameters)
        {
            if (parameters != null && parameters.RequestType == "GetAutoCompleteValues")
            {
                // The suggestions come back as JSON in the "auto_complete_values" variable. The
                // target control is found by the name saved in InputStarted.
                var machineAutoCompleteValues = JsonConvert.DeserializeObject<AutoCompleteValues[]>(Variables.ValueFor<string>("auto_complete_values"));

                UIDispatcher.ShowAutoCompleteKeyboard(UserVariables.ValueFor<string>("auto_complete_param_name").FindByName<ITextInput>(this), machineAutoCompleteValues);
            }
            else
                base.ValidationComplete(parameters);
        }

        protected override void BarcodeReaded(BarcodeReadEventArgs e)
        {
            base.BarcodeReaded(e);
            // The work is queued on the UI thread at Input priority. Command states are refreshed
            // before the check, so Next runs only if its enabled condition now holds.
            if (UIDispatcher.ScreenPage.SkipPageWhenReadingBarcode)
                Run.OnUiThread(null, () =>
                {
                    CommandManager.InvalidateRequerySuggested();
                    if (CanExecuteNext(null))
                        NextCommand.Execute(null);
                }, DispatcherPriority.Input);
        }

        private void EnterAmount()
        {
            // Only the processor is switched here; IsFixedPrice is left unchanged.
            ClientServiceManager.CurrentItem.CommissionProcessor = new CommissionProcessorVat();
            UIDispatcher.ShowMoneyInputKeyboard();
        }

        private void SumTextBoxMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            EnterAmount();
        }
    }
}
