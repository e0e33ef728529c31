/*
 * This is the phone-number step of the refund flow. The input takes its mask and allowed codes
 * from kiosk properties and is two-way bound to the phone number in the shared refund context.
 * Pressing next first checks the confirmation-code generation limit. It then sends the payment id
 * and trimmed phone number through the base page's request helper. When the server allows the
 * refund, the SMS-code step opens with the confirmation method the server returned.
 */
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.Inputs;
using Dispatcher.Xaml.InfoPages.Refund.Base;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.DB.Enums;
using log4net;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.RefundPaymentData;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Utilities;

namespace Dispatcher.Xaml.InfoPages.Refund
{
    public partial class PhoneEnter : BaseRefundPage
   {
        #region Constructors

        public PhoneEnter()
        {
            InitializeComponent();

            PhoneNumberInput.Mask = KioskData.GetKioskProperty(KioskPropertyKeys.PhonesRefundPaymentMask);
            PhoneNumberInput.Codes = KioskData.GetKioskProperty(KioskPropertyKeys.ListCodesPhonesRefundPayment);
            // Prefills from the context, so returning here from the SMS-code step shows the number
            // typed before.
            PhoneNumberInput.Text = RefundContext.PhoneNumber ?? string.Empty;
            // What the client types goes back to the refund context, bound only now that the mask is set.
            PhoneNumberInput.SetBinding(PhoneInput.TextProperty, new Binding("RefundContext.PhoneNumber") { Source = this, Mode = BindingMode.TwoWay });
        }

        #endregion

        #region BasePayment

        protected override void InputСompleted()
        {
            base.InputСompleted();
        }


        protected void SendRefundPaymentRequest()
        {
            // When the limit is reached, no request is sent and closing the message also closes
            // the whole refund dialog.
            if (!RefundContext.CanGenerateWelvito())
            {
                Helpers.UIDispatcher.ShowInfoMessageBoxForPopupWithTryTranslate(((int)Terminal1LangMessage.CountGenerationSmsCodeLimitExceeded).ToString(), 15, true, true, false, true, null, () => Helpers.UIDispatcher.CloseDialogWindow());
                return;
            }

            SendRefundRequest(() => ConnectionManager.RefundPaymentService.RefundPayment(GetRefundPaymentsRequest()),
                              (result) =>
                              {
                                  Logger.Info($"Сервер дозволив відкликати платіж #{RefundContext.PayId}, Метод підтвердження: {result.ConfirmMethod}.");
                                  // The completion callback runs on the background thread, so
                                  // opening the next step is marshalled to the UI thread.
                                  Run.OnUiThread(null,() => Helpers.UIDispatcher.ShowMessageBox(new SmsCodeEnter(result.ConfirmMethod), dialogCloseTimeout: 60, hideClose: true, selectFooterButton: true), DispatcherPriority.Normal);
                              });
        }

        private RefundPaymentsRequest GetRefundPaymentsRequest()
        {
            return new RefundPaymentsRequest()
            {
                PayId = RefundContext.PayId,
                PhoneNumber = ValueFormatter.Trim(RefundContext.PhoneNumber)
            };
        }


        #endregion BasePayment

        #region Events

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            SendRefundPaymentRequest();
        }

        #endregion
    }
}
