/*
 * This is the confirmation-code step of the refund flow. Its code input is configured from five
 * kiosk properties, and the page exposes the confirmation method received by the phone-entry step.
 * Pressing next checks the generation limit and then sends the payment id, the trimmed phone
 * number and the entered code. A response that lists refunded payments stores them in the refund
 * context and loads the summary page. A failed request clears the entered code. Back reopens the
 * phone-entry step, which prefills the number still held in the context.
 */
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Buttons;
using Dispatcher.Xaml.InfoPages.Refund.Base;
using Interfaces.DB.Enums;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.RefundPaymentData;
using System.Linq;
using System.Windows;
using Utilities;

namespace Dispatcher.Xaml.InfoPages.Refund
{
    public partial class SmsCodeEnter : BaseRefundPage
    {
        #region Properties

        private RefundConfirmWelvitoMehtod _confirmMethod;

        public RefundConfirmWelvitoMehtod ConfirmMethod
        {
            get => _confirmMethod;
            set
            {
                // Skips the change notification when the same method is assigned again.
                if (_confirmMethod == value) return;
                _confirmMethod = value;
                NotifyPropertyChanged(nameof(ConfirmMethod));
            }
        }

        #endregion Properties

        #region Constructors

        public SmsCodeEnter()
        {
            InitializeComponent();
            Sms.DisplayPattern = KioskData.GetKioskProperty(KioskPropertyKeys.SmsCoderCodeRefundPaymentPattern);
            Sms.FullMask = KioskData.GetKioskProperty(KioskPropertyKeys.SmsCoderCodeRefundPaymentMask);
            Sms.CompleteMask = KioskData.GetKioskProperty(KioskPropertyKeys.SmsCoderCodeRefundPaymentMaskComplete);
            Sms.ProcessMask = KioskData.GetKioskProperty(KioskPropertyKeys.SmsCoderCodeRefundPaymentMaskProcess);
            Sms.CueText = KioskData.GetKioskProperty(KioskPropertyKeys.SmsCoderCodeRefundPaymentCue);
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the input is configured before the method is
        /// assigned and announced.
        /// </summary>
        public SmsCodeEnter(RefundConfirmWelvitoMehtod confirmMethod) : this() => ConfirmMethod = confirmMethod;

        #endregion Constructors

        #region BasePayment
        protected override void InputСompleted()
        {
            base.InputСompleted();
        }

        #endregion BasePayment

        #region Events


        private void SendRefundConfirm()
        {
            // This repeats the phone-entry step's limit check; reaching the limit ends the whole
            // refund dialog when the message closes.
            if (!RefundContext.CanGenerateWelvito())
            {
                Helpers.UIDispatcher.ShowInfoMessageBoxForPopupWithTryTranslate("Перевищено ліміт спроб генерацій коду підтвердження!", 15, true, true, false, true, null, () => Helpers.UIDispatcher.CloseDialogWindow());
                return;
            }

            SendRefundRequest(() => ConnectionManager.RefundPaymentService.RefundPaymentSmsConfirm(GetRefundConfirmRequest()),
                              (result) =>
                              {
                                  // A successful response with a missing or empty list is still
                                  // shown as an error. The error callback is not called then, so
                                  // the code stays filled in and the base helper closes the
                                  // validation popup.
                                  if (result.RefundedPayments?.Any() == true)
                                  {
                                      // Each refunded entry becomes a Payment carrying only its id
                                      // and receipt.
                                      RefundContext.RefundedPayments =
                                          result.RefundedPayments.Select(x => new Payment() 
                                                                            { 
                                                                                PayID = x.PayId,
                                                                                Receipt = x.Receipt
                                                                            })
                                                                 .ToList();

                                      Logger.Info($"Платіж #{RefundContext.PayId} відкликано.");

                                      // The payments are stored first, so they are already in the
                                      // shared context that the summary page exposes.
                                      Helpers.UIDispatcher.LoadPage("InfoPages/Refund/RefundSummary",
                                                                    disableCurrentPopUp: false,
                                                                    addHistory: false,
                                                                    handover: true);
                                  }
                                  else
                                      Helpers.UIDispatcher.ShowInfoMessageBoxForPopupWithTryTranslate(((int)Terminal1LangMessage.ErrorWhenSendingRequestRefundPayment).ToString(), 15, true, true, false, true);
                              },
                              (result) =>
                              {
                                  // Clears the code after a failed confirmation.
                                  RefundContext.WelvitoCode = string.Empty;

                                  // A null result falls back to false in the base helper, so it
                                  // does not close the validation popup itself.
                                  return default(bool?);
                              }
                             );
        }

        private RefundSmsConfirmRequest GetRefundConfirmRequest()
        {
            return new RefundSmsConfirmRequest()
            {
                PayId = RefundContext.PayId,
                PhoneNumber = ValueFormatter.Trim(RefundContext.PhoneNumber),
                WelvitoCode = RefundContext.WelvitoCode
            };
        }
        private void Next_Click(object sender, RoutedEventArgs e)
        {
            SendRefundConfirm();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            Logger.Info("Повертаємося на сторінку вводу номеру телефону для відкликання платежу.");
            // A new phone-entry page is built, and it reads the number back from the refund
            // context.
            Helpers.UIDispatcher.ShowMessageBox(new PhoneEnter(), dialogCloseTimeout: 60, hideClose: true, selectFooterButton: true);
        }

        #endregion Events
    }
}
