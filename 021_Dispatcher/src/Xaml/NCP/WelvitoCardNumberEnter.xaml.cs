/*
 * Code-behind for a page that takes a card number, either typed or read from a card reader. On
 * construction it marks the payment method as the NCP one. It pre-fills card_number from the first
 * client service that already holds a non-empty web card_number variable. When a card is read, its
 * number goes into the grouped input. If the SkipPageWhenReadingViaNFC setting is on, the view
 * model's Next command is then queued.
 */
namespace Dispatcher.Xaml.NCP
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Dispatcher.Commands;
    using Dispatcher.Context;
    using Dispatcher.Controls;
    using Dispatcher.Controls.Base;
    using Dispatcher.Helpers;
    using Dispatcher.Xaml.NCP.ViewModels;
    using Interfaces;
    using Garvifen.BusinessObjects;
    using Garvifen.BusinessObjects.Payments;

    /// <summary>
    /// Interaction logic for WelvitoCardNumberEnter.xaml
    /// </summary>
    public partial class WelvitoCardNumberEnter : Page
    {
        bool _needSkipCardPage;

        public WelvitoCardNumberEnter()
        {
            // Assigned before InitializeComponent, so bindings created while loading the markup
            // already see the view model.
            this.DataContext = new WelvitoCardNumberEnterVM();
            ClientServiceContext.PayMethod = PaymentMethod.Payment_NCP.GetId();

            InitializeComponent();

            // A missing setting counts as false, and the page stays open after a card read.
            _needSkipCardPage = ModuleContext.ServiceDictionary.GetValue("SkipPageWhenReadingViaNFC", false);
            var service = ClientServiceManager.ClientServices.FirstOrDefault(s => s.Variables.FirstOrDefault(v => v.VarType == VariableType.Web && v.Name == "card_number" && !string.IsNullOrEmpty(v.Value.ToString())) != null);
            var cardNumberValue = service?.Variables.First(v => v.Name == "card_number").Value;
            if (cardNumberValue != null)
                this.UserVariables["card_number"] = cardNumberValue;
        }

        protected override void CardReaderOnCardInserted(object sender, CommandResult<CardData> e) {
            // The last argument is the inverse of the skip setting, so the dispatcher gets true
            // only when the page will not advance on its own.
            UIDispatcher.CardReaderOnCardInserted(e, cardData => {
                SetCardNumberValue(cardData.Number);

                if (_needSkipCardPage) {
                    Logger.Info("Перехід на наступну сторінку по прараметру SkipPageWhenReadingViaNFC.");
                    Utilities.Run.BeginInvokeOnUiThread(null, () => {
                        (DataContext as WelvitoCardNumberEnterVM)?.NextCommand?.Execute(null);
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                }
            }, !_needSkipCardPage);
        }

        private void SetCardNumberValue(string value) {
            if (String.IsNullOrEmpty(value))
                return;
            // Requerying after setting the text lets NextCommand re-evaluate its enabled state
            // with the new number.
            Utilities.Run.OnUiThread(this, () => {
                GroupedInput.InputText = value;
                CommandManager.InvalidateRequerySuggested();
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }
    }
}
