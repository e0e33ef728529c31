/*
 * Runs cash encashment for a payment terminal. PerformEncash unlocks the validator and checks the
 * receiver state, cassette position and open cassette in the local database. It then closes
 * pending payments and payouts and uploads the unsent ones. Next it reconciles the cassette with
 * the server under a retry policy. Only after that does it close the cassette, or record a partial
 * encashment, locally and print the check. Services are resolved lazily through DependencyManager
 * and cached in fields on first use. Every check-printing path ends in the private
 * PrintEncashCheck overload, which builds the check from an IEncashmentCheckFactory.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Media.Imaging;
using PaymentModules.Encashment;
using PaymentModules.Encashment.Facotory;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.PR;
using Interfaces;
using Interfaces.PaymentReceiver;
using Interfaces.DB;
using Interfaces.Event;
using Interfaces.Modules;
using Interfaces.Printers;
using Interfaces.Printers.Enum;
using log4net;
using Polly;
using SettingsConfig;
using Utilities;
using DependencyManager = Utilities.DependencyManager;
using Garvifen.BusinessObjects.Exceptions;

namespace PaymentModules
{
    class EncashmentManager : IEncashmentManager
    {
        #region Fields

        protected readonly ILog Logger = LogManager.GetLogger("EncashmentManager");

        private IPaymentsReceiver _paymentsReceiver;

        /// <summary>
        /// Only awaited inside PerformEncash and never signalled in this class, so each WaitOne on
        /// it pauses for its full timeout.
        /// </summary>
        private readonly ManualResetEvent _closePaymentWaiter = new ManualResetEvent(false);

        private IDBPaymentContext _paymentContextManager;

        private IDBPayoutManager _payoutContextManager;

        private IConnectionManager _connectionManager;
        private IDBEventManager _eventManager;
        private ICashSnapshotManager _cashSnapshotManager;
        #endregion Fields

        #region Propeties

        /// <summary>
        /// Each of these properties resolves its service on first access and reuses the cached
        /// instance afterwards.
        /// </summary>
        protected IPaymentsReceiver PaymentsReceiver => _paymentsReceiver ?? (_paymentsReceiver = DependencyManager.Resolve<IPaymentsReceiver>());
        public IDBPaymentContext PaymentContextManager => _paymentContextManager ?? (_paymentContextManager = DependencyManager.Resolve<IDBPaymentContext>());
        public IDBPayoutManager PayoutContextManager => _payoutContextManager ?? (_payoutContextManager = DependencyManager.Resolve<IDBPayoutManager>());
        public IConnectionManager ConnectionManager => _connectionManager ?? ( _connectionManager= DependencyManager.Resolve<IConnectionManager>());
        public IDBEventManager EventManager => _eventManager ?? ( _eventManager = DependencyManager.Resolve<IDBEventManager>());
        public ICashSnapshotManager CashSnapshotManager => _cashSnapshotManager ?? (_cashSnapshotManager = DependencyManager.Resolve<ICashSnapshotManager>());
        
        /// <summary>
        /// Resolved on every access, so settings are read from SettingsManager each time they are
        /// used.
        /// </summary>
        private Settings Settings => DependencyManager.Resolve<SettingsManager>().Settings;

        #endregion Propeties

        /// <summary>
        /// Виконати інкасацію
        /// </summary>
        /// <param name="userId">Ід користувача, що інкасує</param>
        /// <param name="isPartialEncashment">True - якщо часткова інкасація, False - якщо повна</param>
        /// <returns>Результат інкасації</returns>
        public EncashResult PerformRemoteEncash(int userId, bool isPartialEncashment = false)
        {
            // Remote encashment passes a fixed user name and a login built from the id. It ignores
            // whether the cassette was removed and prints no check.
            return PerformEncash(userId, "Віддалена інкасація", $"userId:{userId}", true, false, isPartialEncashment);
        }
        
        /// <summary>
        /// Виконати інкасацію
        /// </summary>
        /// <param name="userId">Ід користувача, що інкасує</param>
        /// <param name="userName">Ім'я користувача, що інкасує</param>
        /// <param name="userLogin">Логін користувача, що інкасує</param>
        /// <param name="encashWithoutCassette">Інкасувати незважаючи на те, що касету не знято</param>
        /// <param name="printEncashmentCheck">Надрукувати чек про інкасацію</param>
        /// <param name="isPartialEncashment">True - якщо часткова інкасація, False - якщо повна</param>
        /// <param name="preparePrintRecript"></param>
        /// <returns>Результат інкасації</returns>
        public EncashResult PerformEncash(int userId, string userName, string userLogin, bool encashWithoutCassette, bool printEncashmentCheck = true, bool isPartialEncashment = false, Action preparePrintRecript = null)
        {
            Logger.InfoFormat("Інкасація. Інкасатор {0}({1})", userName, userLogin);

            // Failures inside UnlockValidator are only logged, so the checks below run even if
            // unlocking throws.
            UnlockValidator();

            var state = PaymentsReceiver.State;
            // Only the Enabled and Disabled states allow encashment; any other receiver state ends
            // it with a failed result.
            if (state != PrState.Enabled && state != PrState.Disabled)
            {
                Logger.Info("Поточний стан модуля не дозволяє провести інкасацію");
                return new EncashResult { Result = false, Comment = "Поточний стан модуля не дозволяє провести інкасацію" };
            }

            var validator = DependencyManager.Resolve<IPaymentsReceiver>().Validator;
            // With no validator the cassette-position check is skipped. Otherwise the cassette
            // counts as removed only in the DropCassetteOutOfPosition state.
            if (validator != null && validator.CurrentState != Interfaces.CashValidator.Enums.ValidatorState.DropCassetteOutOfPosition )
            {
                if (encashWithoutCassette)
                {
                    Logger.Warn("Касета не знята");
                }
                else
                {
                    Logger.Info("Касета не знята, інкасація не може бути проведена");
                    return new EncashResult { Result = false, Comment = "Касета не знята, інкасація не може бути проведена" };
                }
            }

            // A zero id from the database means no open cassette exists.
            var cassetteId = PaymentContextManager.LastOpenCassetteId;
            if (cassetteId == 0)
            {
                Logger.Info("В БД не знайдено відкриту касету. Інкасація не може бути проведена");
                return new EncashResult { Result = false, Comment = "В БД не знайдено відкриту касету. Інкасація не може бути проведена" };
            }

            if (isPartialEncashment && !PaymentContextManager.GetCassetteBillsInfo(cassetteId, false).Any())
            {
                var msgPartial = "Відсутні купюри для ЧАСТКОВОЇ інкасації. Часткова інкасація не може бути проведена";
                Logger.Warn(msgPartial);
                return new EncashResult { Result = false, Comment = msgPartial };
            }

            var countOfBills = PaymentContextManager.GetCassetteBillsInfo(cassetteId).Count;
            // A cassette with a recorded removal time is already closed and cannot be encashed
            // again.
            var isClosedCassette = PaymentContextManager.GetCassetteRemovedTime(cassetteId) != null;
            if (countOfBills == 0)
            {
                Logger.Info("Відсутні купюри для інкасації. Інкасація не може бути проведена");
                return new EncashResult { Result = false, Comment = "Відсутні купюри для інкасації. Інкасація не може бути проведена" };
            }

            if (isClosedCassette)
            {
                Logger.Info("Касета закрита. Інкасація не може бути проведена");
                return new EncashResult { Result = false, Comment = "Касета закрита. Інкасація не може бути проведена" };
            }

            // Local payments and payouts are closed before the upload below so they are included
            // in what is sent to the server.
            var paymentsClosed = PaymentContextManager.CloseAllPayments();
            if (paymentsClosed > 0)
            {
                Logger.InfoFormat("Закрито {0} раніше відкритих платежів", paymentsClosed);
            }

            var payments = PaymentContextManager.GetPaymentsWithBrokenOpenTime();

            foreach (var pay in payments)
            {
                // Each such payment gets the current UTC time as one timestamp and that time plus
                // a RandomHelper.Get(1, 500) millisecond offset as the other.
                PaymentContextManager.ChangePaymentTime(pay.PayID, DateTime.UtcNow, DateTime.UtcNow.AddMilliseconds(RandomHelper.Get(1, 500)));
                // Nothing sets _closePaymentWaiter, so this adds a 5-second pause per broken
                // payment; three such payments add about 15 seconds.
                _closePaymentWaiter.WaitOne(5000);
            }

            var payoutsClosed = PayoutContextManager.CloseAllPayouts();
            if (payoutsClosed > 0)
            {
                Logger.InfoFormat("Закрито {0} раніше відкритих видач.", payoutsClosed);
            }

            // Captured once so the server copy of the cassette and the local CloseCassette or
            // partial-encashment record carry the same removal time.
            DateTime now = DateTime.UtcNow;
            bool hasConnection = ConnectionManager.IsConnected;
            // Retry(3) allows one attempt plus up to three retries, each rerunning the whole block
            // below. Only StatusCodeException is retried; any other exception, or the fourth
            // failure, goes straight to the catch.
            var packAndPublishRetryPolicy = Policy
                .Handle<StatusCodeException>()
                .Retry(3, (exception, attempt) =>
                {
                    Logger.DebugFormat("Звірка касети №{0} неуспішна. Спроба {1}/3", cassetteId, attempt);
                    Logger.Error(exception.Message);
                });


            try
            {
                packAndPublishRetryPolicy.Execute(() =>
                    {
                        // Disposed at the end of every attempt, so a retry reacquires the service
                        // from ConnectionManager.
                        using (var paymentsService = ConnectionManager.PaymentsService)
                        {
                            Payment payment;
                            do
                            {
                                // Refreshed on each pass so the catch block can report the latest
                                // known connection state.
                                hasConnection = ConnectionManager.IsConnected;
                                payment = PaymentContextManager.CashPaymentToSend(new string[0]);
                                if (payment != null)
                                {
                                    Logger.InfoFormat("Відправка платежу #{0} на сервер...", payment.PayID);
                                    // The payment is marked as sent only after delivery returns,
                                    // so a delivery exception leaves it unsent for the next pass
                                    // or retry.
                                    paymentsService.DeliveryPaymentZip(ArchiverSerializer.ArchiveObject(payment));
                                    PaymentContextManager.MarkPaymentAsSent(payment.PayID);
                                    Logger.InfoFormat("Платіж #{0} успішно відправлено на сервер", payment.PayID);
                                }
                            }
                            while (payment != null);

                            Garvifen.BusinessObjects.Payouts.Payout payout;
                            do
                            {
                                // Same pattern as the payment loop: fetch, deliver, then mark,
                                // repeating until nothing is left to send.
                                payout = PayoutContextManager.PayoutToSend(new string[0]);
                                if (payout != null)
                                {
                                    Logger.InfoFormat("Відправка видачі #{0} на сервер...", payout.PayoutId);
                                    paymentsService.DeliverPayoutZip(ArchiverSerializer.ArchiveObject(payout));
                                    PayoutContextManager.MarkPayoutAsSent(payout.PayoutId);
                                    Logger.InfoFormat("Видача #{0} успішно відправлена на сервер", payout.PayoutId);
                                }
                            }
                            while (payout != null);
                            // For a partial encashment the cash balance snapshot goes to the
                            // server before the cassette is reconciled.
                            if (isPartialEncashment)
                            {
                                CashSnapshotManager.SendCashBalanceSnapshot(false);
                            }
                            // The open cassette is filled with the remover, the shared timestamp,
                            // the partial flag, bill movement history and payout info, and is then
                            // sent to the server.
                            var cass = PaymentContextManager.LastOpenCassette;
                            cass.RemovedBy = userId;
                            cass.TimeRemoved = now;
                            cass.IsPartialEncashment = isPartialEncashment;
                            cass.BillMoveHistory = PaymentContextManager.GetBillsMoveHistory().ToList();

                            CashSnapshotManager.SetPayoutInfo(cass);

                            Logger.DebugFormat("Звірка касети №{0} з сервером...", cassetteId);
                            paymentsService.CloseCassette(cass);
                        }

                        Logger.DebugFormat("Звірка касети №{0} успішна. Проведення інкасації", cassetteId);

                    }
                );
            }
            catch (Exception e)
            {
                // Any failure here returns before the cassette is touched locally, so the cassette
                // stays open in the database and encashment can be attempted again.
                hasConnection = ConnectionManager.CheckConnectionExists(refresh: false);
                Logger.DebugFormat("Звірка касети №{0} неуспішна.", cassetteId);
                Logger.Error(e.Message, e);
                return new EncashResult
                {
                    Result = false,
                    Comment = "Звірка касети неуспішна. Інкасація не може бути проведена. Зверніться до менеджера",
                    HasNoConnection = !hasConnection
                };
            }

            if (!isPartialEncashment)
            {
                // cassetteId is replaced with the value returned by CloseCassette, and that value
                // is what the printed check refers to.
                cassetteId = PaymentContextManager.CloseCassette(userId: userId, dateTime: now, isPartialEncashment: isPartialEncashment);
                Logger.InfoFormat("Касета #{0} закрита", cassetteId);
            }
            else
            {
                Logger.InfoFormat("Часткове закриття касети #{0}.", cassetteId);
                PaymentContextManager.ToCarryOutPartialEncashment(userId: userId, dateTime: now);
            }
            // Runs after the local close and before printing, so the caller can prepare for the
            // check.
            preparePrintRecript?.Invoke();

            if (printEncashmentCheck)
            {
                PrintEncashCheck(userId, userName, userLogin, cassetteId: cassetteId);
            }
            // Clears the cashbox-not-installed error once encashment has succeeded.
            PaymentsReceiver.SetErrorType(PR_ERROR_TYPE.ET_PR_CASHBOX_NOT_INSTALLED, set: false, needToUpdateLastErrorType: true);
            Logger.Info("Інкасація виконана успішно");
            return new EncashResult { Result = true };
        }

        /// <summary>
        /// Prints into an IXmlCheckPrint instead of a physical printer and converts its accumulated
        /// text to HTML. The printer-state check is skipped, and a PrinterException from the
        /// private overload reaches the caller.
        /// </summary>
        public string GetEncashCheckForEmail(long cassetteId, int userId, string userName, string userLogin)
        {
            var printer = DependencyManager.Resolve<IXmlCheckPrint>() ;
            PrintEncashCheck((ICheckPrint)printer, userName, userLogin, cassetteId);
            var html = EncashmentCheckToHtmlConverter.ToHtml(printer.Text, true);
            Logger.Info("Інкасаційний чек успішно конвертовано");
            return html;
        }

        /// <summary>
        /// Same rendering as the email variant, then drawn into an image of the given size. Freeze
        /// makes the WPF image immutable so other threads can use it.
        /// </summary>
        public BitmapImage GetEncashCheckImage(long cassetteId, int userId, string userName, string userLogin, int imageWidth, int imageHeight)
        {
            var printer = DependencyManager.Resolve<IXmlCheckPrint>();
            PrintEncashCheck((ICheckPrint)printer, userName, userLogin, cassetteId);
            var image = ImageHelper.GetImageFromHtml(EncashmentCheckToHtmlConverter.ToHtml(printer.Text, true), imageWidth, imageHeight);
            image.Freeze();
            return image;
        }

        public bool PrintEncashCheck(int userId, string userName, string userLogin)
        {
            // Uses the database's LastCasetteId, not the last open cassette, so a check can be
            // reprinted after the cassette is closed.
            long cassetteId = PaymentContextManager.LastCasetteId;
            return PrintEncashCheck(userId, userName, userLogin, cassetteId);
        }

        /// <summary>
        /// Returns false when the printer is not Ok, when cassetteId is 0, or when a
        /// PrinterException occurs. The private overload swallows other exceptions, so those still
        /// lead to true.
        /// </summary>
        public bool PrintEncashCheck(int userId, string userName, string userLogin, long cassetteId)
        {
            Logger.InfoFormat("Друк інкасаційного чеку. Інкасатор {0}({1})", userName, userLogin);

            if (PaymentsReceiver.PrinterState != PrinterState.Ok)
            {
                Logger.Info("Принтер не готовий до друку, інкасаційний чек не може бути надруковано");
                return false;
            }
            try
            {
                if (cassetteId == 0)
                {
                    Logger.Info("В БД не знайдено касету. Друк інкасаційного чеку неможливий.");
                    return false;
                }

                var printer = DependencyManager.Resolve<ICheckPrint>();
                PrintEncashCheck(printer, userName, userLogin, cassetteId);
                Logger.Info("Друк інкасаційного чеку виконано успішно.");
            }
            catch (PrinterException e)
            {
                Logger.ErrorFormat("{0}. Статус: {1}", e.Message, e.StatusCode);
                // A printer failure is written to the event log. It also flags the receiver with a
                // printer error unless the terminal may work without a printer.
                EventManager.AddToEventLog(EventSource.SPF_Application_SRC, EventCode.EVENT_CODE_13820);
                if (!Settings.PrintersSettings.WorkWithoutPrinter)
                    PaymentsReceiver.SetErrorType(PR_ERROR_TYPE.ET_PR_PRINTER_ERROR, set: true, needToUpdateLastErrorType: true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Prints EncashCheckCount copies, so 0 or a negative count prints nothing. A PrinterException
        /// is logged and passed on to the caller; every other exception is logged and swallowed.
        /// </summary>
        private void PrintEncashCheck(ICheckPrint checkPrint, string userName, string userLogin, long cassetteId)
        {
            IEncashmentCheckFactory chkFactory = DependencyManager.Resolve<IEncashmentCheckFactory>();
            // StringDictionary keys are stored in lower case, so the factory sees these exact
            // lower-case names.
            var encashFields = new StringDictionary
            { { "cassette_id", cassetteId.ToString() }, //Id касети
                { "user_name", userName },
                { "user_login", userLogin } };
            try
            {
                var checkToPrint = chkFactory.Create(encashFields);
                // Each copy is printed from the same check built once by the factory.
                for (int i = 0; i < Settings.PrintersSettings.EncashCheckCount; i++)
                {
                    Logger.InfoFormat("Друк чеку інкасації #{0}...", i + 1);
                    checkPrint.PrintCheck(PaymentsReceiver.Printers, checkToPrint.Template, checkToPrint.Parameters, true, false, true, true);

                    Logger.InfoFormat("Друк чеку інкасації #{0} завершено", i + 1);
                }
            }
            catch (PrinterException e)
            {
                Logger.ErrorFormat("{0}. Статус: {1}", e.Message, e.StatusCode);
                throw;
            }
            catch (Encashment.Providers.InvalidContextParamsException e)
            {
                Logger.ErrorFormat("{0}. Параметри: {1}", e.Message, e.ContextParams);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }

        private void UnlockValidator()
        {
            try
            {
                // Null-conditional access skips unlocking when the receiver or its validator is
                // missing; only an explicitly blocked validator is unlocked.
                if (PaymentsReceiver?.Validator?.IsBlocked == true)
                {
                    Logger.Info($"Валідатор забдоковано по причні { PaymentsReceiver.Validator.BlockedState}. Розблоковуємо валідатор.");
                    PaymentsReceiver.Validator.UnlockValidator();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }
    }
}
