/*
 * A payment order page where the user enters payer, recipient, account and transfer details, plus
 * an optional amount. On initialization and after the clear button, the commission processor and
 * fixed-price flag are chosen by whether a money input exists. The Next handler fills the DestName
 * and TranDest templates from the other fields and copies the fields into UserVariables. It
 * enforces the RequiresAmount parameter and then starts requisites validation. ShowTextKeyboard
 * opens the text keyboard and prefills a name field from another filled name field.
 * GridVisibilityConverter shows or collapses elements by the "IsVisible" service parameter named
 * in its converter parameter.
 */
namespace Dispatcher.Xaml.PaymentOrder
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    using Garvifen.BusinessObjects.Commissions;
    using Garvifen.BusinessObjects.Validation;

    using Dispatcher.Context;
    using Dispatcher.Controls;
    using Dispatcher.Controls.Buttons;
    using Dispatcher.Controls.Inputs;
    using Dispatcher.Controls.Primitive;
    using Dispatcher.Extensions;
    using Dispatcher.Helpers;
    using Utilities;
    using System.Globalization;
    using System.Windows.Data;
    using Interfaces;
    using Interfaces.UI.Interfaces;
    using Utilities.ExtensionHelpers;

    /// <summary>
    /// Логика взаимодействия для UserEnter.xaml
    /// </summary>
    public partial class UserEnterClass : Page
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UserEnterClass"/> class.
        /// </summary>
        public UserEnterClass()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Raises the initialized event, selects the commission processor and subscribes to the clear button.
        /// </summary>
        /// <param name="e">
        /// The event data.
        /// </param>
        protected override void OnInitialized(EventArgs e)
        {

            // The kiosk lock is closed before the processor is chosen and before the base
            // initialization runs.
            RequisitesValidator.CloseKioskLock();

            // This sets the processor to match whatever amount the current item already holds when
            // the page opens.
            this.EnsureCorrectCommissionProcessor();

            // AddHandler catches ClearedEvent as it routes up from any ClearAllButton inside the
            // page, so no handler is needed on each button.
            this.AddHandler(ClearAllButton.ClearedEvent, new RoutedEventHandler(this.SumClearedTarget));
            base.OnInitialized(e);
        }


        #endregion

        #region Methods

        /// <summary>
        /// Перевод на страницы ввода любого из вида: Percent, UserMoney, Fixed, NomInal
        /// </summary>
        private void EnterAmount()
        {
            // The VAT processor is assigned before the money keyboard opens, so the amount is
            // entered under it whatever processor was set before.
            this.ClientServiceManager.CurrentItem.CommissionProcessor = new CommissionProcessorVat();
            
            UIDispatcher.ShowMoneyInputKeyboard(null, null, null, null, null, false);
        }

        /// <summary>
        /// The sum text box mouse up.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void SumTextBoxMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.EnterAmount();
        }

        /// <summary>
        /// Кнопка "Стереть"
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="routedEventArgs">
        /// The routed event args.
        /// </param>
        private void SumClearedTarget(object sender, RoutedEventArgs routedEventArgs)
        {
            // Both the cash and the input amounts are cleared, so the check below finds no input
            // and falls back to the standard processor with a non-fixed price.
            this.ClientServiceManager.CurrentItem.UserMoneyCash = null;
            this.ClientServiceManager.CurrentItem.UserMoneyInput = null;

            this.EnsureCorrectCommissionProcessor();
        }


        /// <summary>
        /// При переходе на следующий шаг добавим нужную коммиссию
        /// </summary>
        private void EnsureCorrectCommissionProcessor()
        {
            // The rule: an entered amount means the VAT processor with a fixed price. No amount
            // means the standard processor with an editable price.
            if (this.ClientServiceManager.CurrentItem.UserMoneyInput != null)
            {
                this.ClientServiceManager.CurrentItem.CommissionProcessor = new CommissionProcessorVat();
                this.ClientServiceManager.CurrentItem.IsFixedPrice = true;
            }
            else
            {
                this.ClientServiceManager.CurrentItem.CommissionProcessor = new CommissionProcessorStandart();
                this.ClientServiceManager.CurrentItem.IsFixedPrice = false;
            }
        }

        /// <summary>
        /// подготавливает шаблон из ключа 'dest_name'
        /// </summary>
        private void PrepareDestName()
        {
            // DefaultValue holds the template. When it is null or empty the field keeps what the
            // user typed.
            if (string.IsNullOrEmpty(DestName.DefaultValue))
                return;
            string fieldValue = DestName.DefaultValue;
            // Example: the template "%payer_name% for %recipient_name%" with payer "A" and
            // recipient "B" becomes "A for B". Placeholders with no match are left as they are.
            fieldValue = fieldValue.Replace("%payer_name%", PayerName.Text);
            fieldValue = fieldValue.Replace("%recipient_name%", RecipientName.Text);
            DestName.Text = fieldValue;
        }

        /// <summary>
        /// подготавливает шаблон из ключа 'tran_dest'
        /// </summary>
        private void PrepareTranDest()
        {
            // As in PrepareDestName, an empty template leaves TranDest as typed. Each placeholder
            // is replaced by plain substring substitution.
            if (string.IsNullOrEmpty(TranDest.DefaultValue))
                return;
            string fieldValue = TranDest.DefaultValue;
            fieldValue = fieldValue.Replace("%credit_mfo%", CreditMFO.Text);
            fieldValue = fieldValue.Replace("%tel_number%", Phone.Text);
            fieldValue = fieldValue.Replace("%payer_name%", PayerName.Text);
            // This uses DestName.Text, which PrepareDestName has already filled when called from
            // NextMouseUp.
            fieldValue = fieldValue.Replace("%dest_name%", DestName.Text);
            fieldValue = fieldValue.Replace("%dest_okpo%", DestOKPO.Text);
            fieldValue = fieldValue.Replace("%credit_account_number%", CreditAccountNumber.Text);
            fieldValue = fieldValue.Replace("%acc_number%", AgreementID.Text);
            fieldValue = fieldValue.Replace("%recipient_name%", RecipientName.Text);
            fieldValue = fieldValue.Replace("%recipient_inn%", RecipientINN.Text);
            TranDest.Text = fieldValue;
        }

        /// <summary>
        /// Перейти на следующий шаг
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void NextMouseUp(object sender, RoutedEventArgs e)
        {
            // DestName is prepared first, so the %dest_name% placeholder in TranDest receives the
            // filled destination name.
            this.PrepareDestName();
            this.PrepareTranDest();
            this.UserVariables["credit_mfo"] = this.CreditMFO.Text;
            this.UserVariables["tran_dest"] = this.TranDest.Text;
            // The agreement number is stored only when it is not empty; otherwise "acc_number" is
            // removed from Variables. The recipient name and INN below follow the same pattern.
            if (!string.IsNullOrEmpty(this.AgreementID.Text))
            {
                this.UserVariables["acc_number"] = this.AgreementID.Text;
            }
            else
                this.Variables.Remove("acc_number");
            this.UserVariables["tel_number"] = this.Phone.Text;
            this.UserVariables["payer_name"] = this.PayerName.Text;
            this.UserVariables["credit_account_number"] = this.CreditAccountNumber.Text;
            this.UserVariables["dest_name"] = this.DestName.Text;
            this.UserVariables["dest_okpo"] = this.DestOKPO.Text;

            if (!string.IsNullOrEmpty(this.RecipientName.Text))
            {
                this.UserVariables["recipient_name"] = this.RecipientName.Text;
            }
            else
                this.Variables.Remove("recipient_name");

            if (!string.IsNullOrEmpty(this.RecipientINN.Text))
            {
                this.UserVariables["recipient_inn"] = this.RecipientINN.Text;
            }
            else
                this.Variables.Remove("recipient_inn");


            this.ClientService.DisplayData = this.DestName.Text;
            // The processor is chosen again just before moving on, so it reflects the final amount
            // state.
            this.EnsureCorrectCommissionProcessor();
            // RequiresAmount defaults to false. When it is true and no amount was entered, a
            // message is shown and validation does not start.
            if (ServiceParametersProvider.GetValue<bool>("RequiresAmount", false))
            {
                if (this.ClientServiceManager.CurrentItem.UserMoneyInput == null)
                {

                    UIDispatcher.ShowTextMessageBox(
                        1687, 30, true);
                    return;
                }
            }
            // Validation begins only after every variable above has been written.
            RequisitesValidator.BeginValidate();
        }
        
        private void ShowTextKeyboard(object sender, MouseButtonEventArgs e) {
            // Senders that are not ITextInput are ignored.
            var input = sender as ITextInput;
            if (input == null)
                return;

            var defaultValue = String.Empty;
            // For the three name fields, the keyboard is prefilled from another visible, non-empty
            // name field. The checks run in the order PayerName, DestName, RecipientName, and a
            // field never prefills from itself. Example: tapping RecipientName with PayerName
            // hidden and DestName holding "X" prefills "X". Other inputs open with no default.
            if (input.Name == "DestName" || input.Name == "PayerName" || input.Name == "RecipientName") {
                if (input.Name != "PayerName" && PayerName.IsVisible && !String.IsNullOrEmpty(PayerName.Text))
                    defaultValue = PayerName.Text;
                else if (input.Name != "DestName" && DestName.IsVisible && !String.IsNullOrEmpty(DestName.Text))
                    defaultValue = DestName.Text;
                else if (input.Name != "RecipientName" && RecipientName.IsVisible && !String.IsNullOrEmpty(RecipientName.Text))
                    defaultValue = RecipientName.Text;
            }

            if (!String.IsNullOrEmpty(defaultValue))
                UIDispatcher.ShowTextKeyboard(input, false, defaultValue);
            else
                UIDispatcher.ShowTextKeyboard(input, false);
        }

        #endregion
    }

    /// <summary>
    /// One-way converter: the binding parameter names the service parameter, and its "IsVisible"
    /// value decides between Visible and Collapsed, defaulting to true. With no provider resolved,
    /// everything is Visible. ConvertBack is not supported.
    /// </summary>
    class GridVisibilityConverter : IValueConverter {
        /// <summary>
        /// The provider is resolved once, when the converter instance is created.
        /// </summary>
        readonly IServiceParametersProvider serviceParametersProvider = DependencyManager.Resolve<IServiceParametersProvider>();
        
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture) {
            var paramString = parameter.SafeString();
            return serviceParametersProvider == null || serviceParametersProvider.GetValue(paramString, "IsVisible", true) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
