using System;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Dispatcher.MessageBoxes;
using Interfaces.PaymentReceiver;
using Interfaces.PaymentReceiver.Event;
using log4net;
using Utilities;

namespace Dispatcher.Handlers
{
    /// <summary>
    /// Shows the payments receiver's notices to the customer: its messages, and the limit-exceeded
    /// box when an accepted amount goes over a service's maximum (PaymentAmountExceeded) or over the
    /// maximum of all services (AllPaymentAmountMoreAllMaxPay). App.Start initializes it, App.Stop
    /// uninitializes it.
    /// </summary>
    public static class PaymentEventHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger("PaymentEventHandler");

        private static IPaymentsReceiver _paymentsReceiver;

        public static void Initialize()
        {
            _paymentsReceiver = ModuleContext.PaymentsReceiver;
            _paymentsReceiver.MessageShow += PaymentsReceiverMessageShow;
            _paymentsReceiver.PaymentAmountExceeded += PaymentsReceiverAmountExceeded;
            _paymentsReceiver.AllPaymentAmountMoreAllMaxPay += PaymentsReceiverAmountExceeded;
        }

        public static void Uninitialize()
        {
            if (_paymentsReceiver == null)
                return;

            _paymentsReceiver.MessageShow -= PaymentsReceiverMessageShow;
            _paymentsReceiver.PaymentAmountExceeded -= PaymentsReceiverAmountExceeded;
            _paymentsReceiver.AllPaymentAmountMoreAllMaxPay -= PaymentsReceiverAmountExceeded;
            _paymentsReceiver = null;
        }

        private static void PaymentsReceiverMessageShow(object sender, MessageEventArgs e)
        {
            Logger.Info($"Повідомлення від PaymentsReceiver: {e.Message}");
            UIDispatcher.ShowInfoMessageBoxWithTryTranslate(e.Message);
        }

        private static void PaymentsReceiverAmountExceeded(object sender, AmountEventArgs e)
        {
            Logger.Info($"Перевищено ліміт суми платежу: {e.Amount}");
            Run.OnUiThread(null, () => UIDispatcher.ShowMessageBox(new MessageBoxLimitExceeded(e.Amount)));
        }
    }
}
