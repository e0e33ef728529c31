/*
 * Base page for screens that take money. Each instance hooks database errors. On a timeout, or on
 * a listed critical error, it forces the shared PaymentFinalizer to close open payments and load
 * the summary page. A timeout with nothing open returns to the default page. All completion calls
 * go through a static ManualResetEvent, so only one runs at a time across every PaymentPage.
 */
using System;
using System.Linq;
using System.Threading;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.DB.Events;
using log4net;
using Utilities;

namespace Dispatcher.Controls
{
    public class PaymentPage : Page
    {
        #region Properties

        public bool IsPayClicked { get; protected set; }
        public bool ForceCompleteReceiveStarted { get; protected set; }
        protected bool TimerTimedOut { get; private set; }
        protected PaymentFinalizer PaymentFinalizer { get; }

        protected static readonly ILog Logger = LogManager.GetLogger(nameof(PaymentPage));

        #endregion

        /// <summary>
        /// Starts signaled; Reset marks a completion in progress and Set ends it.
        /// </summary>
        private static ManualResetEvent _completeReceiveEvent = new ManualResetEvent(true);

        protected PaymentPage()
        {
            // Any exception is logged and swallowed, and the later steps are skipped; for example,
            // if resolving IDBManager fails, the Unloaded handler is never attached.
            try
            {
                PaymentFinalizer = PaymentFinalizer.Instance;
                IsPayClicked = false;
                ForceCompleteReceiveStarted = false;
                DependencyManager.Resolve<IDBManager>().DbError += OnDbError;
                Unloaded += PageUnloaded;
                ClientServiceContext.UpdateVarsForAnalytics();
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
            }
        }

        private void PageUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Removing the handlers on unload keeps the shared database manager from calling into
            // a page that has left the screen.
            ModuleContext.PaymentsReceiver.UpdatePayoutAvailableBills();
            Unloaded -= PageUnloaded;
            DependencyManager.Resolve<IDBManager>().DbError -= OnDbError;
        }

        public override void TimerTimeout()
        {
            TimerTimedOut = true;
            // Payments count as open when any client service has a non-zero PayId, or when payment
            // is paused.
            if (ModuleContext.ClientServiceManager.ClientServices.Any(r => r.PayId != 0) || ClientServiceContext.IsPaymentPaused)
            {
                Logger.Info("Закриття платіжів по таймауту...");
                CompleteReceiveAndLoadFinalPage(true);
            }
            else
                UIDispatcher.LoadDefaultPage();
        }

        public bool CompleteReceive(bool force = false)
        {
            // Returns false without calling the finalizer while another completion holds the
            // event.
            return ExecuteOnCompleteReceiveEvent(() => PaymentFinalizer.CompleteReceive(force));
        }

        protected void CompleteReceiveAndLoadFinalPage(bool force)
        {
            ExecuteOnCompleteReceiveEvent(() => PaymentFinalizer.CompleteReceiveAndLoadFinalPage(force));
        }

        protected void ExecuteOnCompleteReceiveEvent(Action action)
        {
            // A zero timeout makes this a non-blocking test, so an overlapping call is dropped
            // rather than queued.
            if (!_completeReceiveEvent.WaitOne(0))
                return;
            _completeReceiveEvent.Reset();
            try
            {
                action?.Invoke();
            }
            finally
            {
                _completeReceiveEvent.Set();
            }
        }

        protected TResult ExecuteOnCompleteReceiveEvent<TResult>(Func<TResult> action)
        {
            if (!_completeReceiveEvent.WaitOne(0))
                return default(TResult);
            _completeReceiveEvent.Reset();
            try
            {
                return action != null ? action.Invoke() : default(TResult);
            }
            finally
            {
                _completeReceiveEvent.Set();
            }
        }

        private void OnDbError(object sender, DbErrorArgs e)
        {
            // Only the codes listed here lead to finalization, and only with open or paused
            // payments; other database errors are ignored by this page.
            int[] criticalErrors = { 10 };
            if (e != null && criticalErrors.Contains(e.ErrorCode))
            {
                Logger.Error($"Критична помилка SQLite, SQLiteErrorCode:{e.ErrorCode}, ErrorMessage: {e.ErrorMessage}.");
                if (ModuleContext.ClientServiceManager.ClientServices.Any(r => r.PayId != 0) || ClientServiceContext.IsPaymentPaused)
                {
                    Logger.Info("Закриття платежів через критичну помилку SQLite...");
                    CompleteReceiveAndLoadFinalPage(true);
                }
            }
        }
    }
}
