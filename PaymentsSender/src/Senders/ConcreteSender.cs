using System;
using Garvifen.TerminalServer.PaymentsService;
using Interfaces.Modules;
using log4net;

namespace PaymentsSender.Senders
{
    /// <summary>
    /// Common sending: deliver through the payments service, then mark the item sent. A failed
    /// delivery is logged and leaves the item unsent.
    /// </summary>
    public abstract class ConcreteSender<TItem> : IConcreteSender<TItem, long> where TItem : class
    {
        protected static readonly ILog Logger = LogManager.GetLogger("PaymentsSender");

        protected ConcreteSender(IConnectionManager connectionManager)
        {
            ConnectionManager = connectionManager;
        }

        protected IConnectionManager ConnectionManager { get; }

        public abstract TItem GetItemToSend(long id);

        public abstract TItem GetNextItemToSend(string[] failedIds);

        public abstract long GetId(TItem item);

        protected abstract void Deliver(TItem item, IPaymentsService service);

        protected abstract void MarkAsSent(TItem item);

        public bool SendItem(TItem item, IPaymentsService service)
        {
            try
            {
                Logger.InfoFormat("Відправка {0} #{1} на сервер...", typeof(TItem).Name, GetId(item));
                Deliver(item, service);
                MarkAsSent(item);
                Logger.InfoFormat("{0} #{1} успішно відправлено на сервер", typeof(TItem).Name, GetId(item));
                return true;
            }
            catch (Exception e)
            {
                Logger.Error($"{typeof(TItem).Name} #{GetId(item)} не відправлено: {e.Message}", e);
                return false;
            }
        }
    }
}
