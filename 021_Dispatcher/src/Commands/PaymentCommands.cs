using System;
using System.Windows.Input;
using Dispatcher.Context;
using Dispatcher.Controls.Commands;
using Garvifen.BusinessObjects.Payments;
using log4net;

namespace Dispatcher.Commands
{
    /// <summary>
    /// Commands on a payment already made.
    /// </summary>
    public static class PaymentCommands
    {
        private static readonly ILog Logger = LogManager.GetLogger("PaymentCommands");

        /// <summary>
        /// Whether the last notification was sent; null before the first send.
        /// </summary>
        public static bool? Result { get; private set; }

        /// <summary>
        /// Sends the notification of a payment (SMS or e-mail receipt, a PaymentNotification as
        /// the parameter) through the payments receiver, and keeps the outcome in Result before
        /// returning.
        /// </summary>
        public static readonly ICommand SendPaymentNotification = new RelayCommand(o =>
        {
            var notification = o as PaymentNotification;
            if (notification == null)
            {
                Result = false;
                return;
            }

            try
            {
                Result = ModuleContext.PaymentsReceiver.SendPaymentNotification(notification);
            }
            catch (Exception e)
            {
                Logger.Error("Не вдалося надіслати повідомлення про платіж " + notification.PayId, e);
                Result = false;
            }
        });
    }
}
