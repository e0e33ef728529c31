using System;
using System.Collections.Generic;
using System.Linq;
using Garvifen.BusinessObjects.Payments;
using Interfaces.DB;
using Interfaces.Modules;
using log4net;

namespace PaymentsSender.Senders
{
    /// <summary>
    /// Sends every stored payment and payout not delivered yet (cash, non-cash, payouts). When more
    /// than MaxUndeliveredPayments stay undelivered it stops the receiving of payments, and allows
    /// it again once they all go through.
    /// </summary>
    public class UndeliveredPaymentsSender : IPaymentsSender
    {
        private static readonly ILog Logger = LogManager.GetLogger("PaymentsSender");
        private readonly object _sync = new object();
        private readonly IConnectionManager _connectionManager;
        private readonly CashPaymentSender _cpSender;
        private readonly NonCashPaymentSender _ncpSender;
        private readonly PayoutSender _payoutSender;

        public UndeliveredPaymentsSender(IDBPaymentContext paymentContext, IDBPayoutManager payoutManager, IConnectionManager connectionManager)
        {
            _connectionManager = connectionManager;
            _cpSender = new CashPaymentSender(paymentContext, connectionManager);
            _ncpSender = new NonCashPaymentSender(paymentContext, connectionManager);
            _payoutSender = new PayoutSender(payoutManager, connectionManager);
        }

        public event EventHandler DisableReceivePayments;

        public event EventHandler EnableReceivePayments;

        public int MaxUndeliveredPayments { get; set; } = 100;

        public bool ReceivePaymentsEnabled { get; private set; } = true;

        public int DeliverUndeliveredPayments()
        {
            lock (_sync)
            {
                int delivered = 0, failed = 0;
                using (var service = _connectionManager.PaymentsService)
                {
                    delivered += SendAll(_cpSender, service, ref failed);
                    delivered += SendAll(_ncpSender, service, ref failed);
                    SendAll(_payoutSender, service, ref failed);
                }
                Logger.InfoFormat("Відправлено платежів: {0}, не відправлено: {1}", delivered, failed);
                UpdateReceivePayments(failed);
                return delivered;
            }
        }

        private static int SendAll<T>(ConcreteSender<T> sender, Garvifen.TerminalServer.PaymentsService.IPaymentsService service, ref int failed) where T : class
        {
            var failedIds = new List<string>();
            var delivered = 0;
            T item;
            while ((item = sender.GetNextItemToSend(failedIds.ToArray())) != null)
            {
                if (sender.SendItem(item, service))
                    delivered++;
                else
                    failedIds.Add(sender.GetId(item).ToString());
            }
            failed += failedIds.Count;
            return delivered;
        }

        private void UpdateReceivePayments(int undelivered)
        {
            if (ReceivePaymentsEnabled && undelivered > MaxUndeliveredPayments)
            {
                ReceivePaymentsEnabled = false;
                DisableReceivePayments?.Invoke(this, EventArgs.Empty);
            }
            else if (!ReceivePaymentsEnabled && undelivered == 0)
            {
                ReceivePaymentsEnabled = true;
                EnableReceivePayments?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
