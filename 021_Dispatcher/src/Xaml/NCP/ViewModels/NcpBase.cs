/*
 * Runs the non-cash payment (NCP) exchange with the payments service. It builds start and confirm
 * arguments from the client services, sends validate, start and confirm requests, and copies each
 * reply into the shared NCP context and the service variables. A static event marks a validation
 * or start as in progress, so only one runs at a time across every derived view model. After a
 * start, CheckNcpStatus runs one status poll at a time on its own thread. A background cleanup
 * then releases the slot for the next poll. Success callbacks run on whichever thread made the
 * request.
 */
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Dispatcher.Helpers.Router;
using Interfaces.ClientService;
using PaymentModules;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Exceptions;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Payments;
using Garvifen.TerminalServer.PaymentsService;
using System;
using System.Linq;
using System.Threading;
using Utilities;
using Dispatcher.Commands;
using Dispatcher.Context;
using Interfaces.PosTerminal;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.NCP.ViewModels
{
    public class NcpBase : PageVM
    {
        /// <summary>
        /// Set while no status poll is running. CheckNcpStatus resets it to claim the single poll
        /// slot, and CloseNcpStatusPollerThread sets it again. It starts set so the first poll can
        /// begin.
        /// </summary>
        private static ManualResetEvent _checkNcp = new ManualResetEvent(true);
        /// <summary>
        /// Thread of the most recent poll, replaced by each CheckNcpStatus call and read by the
        /// cleanup.
        /// </summary>
        private static Thread _checkNcpStatusPollerThread;
        /// <summary>
        /// Stop signal for the current poll, created unsignalled for each poll. The poller waits on
        /// it for up to one second per loop turn, so setting it ends the loop at the next wait.
        /// </summary>
        private static ManualResetEvent _exit;
        protected static INCPContext NcpContext => PageVM.ClientServiceContext.NCPContext;
        protected static IClientService ClientService => ClientServiceManager.CurrentItem;
        public int PayMethod => ClientServiceContext.PayMethod;

        /// <summary>
        /// Signalled means idle. ValidateNcp and StartNcp reset it while a request is out and set
        /// it again in their finally blocks, so it is restored even after an exception.
        /// </summary>
        private static ManualResetEvent _validationInProgress = new ManualResetEvent(true);

        /// <summary>
        /// Non-blocking check: WaitOne(0) returns false while the event is reset, so this is true
        /// during a validation or start.
        /// </summary>
        public static bool InValidationProcess => !_validationInProgress.WaitOne(0);

        /// <summary>
        /// Resolved on first use and then shared by every POS-terminal request in this class.
        /// </summary>
        private static Lazy<IPosPaymentManager> PosPaymentReceiver { get; } =
            new Lazy<IPosPaymentManager>(DependencyManager.Resolve<IPosPaymentManager>);

        /// <summary>
        /// Sums the entered amount (a missing input counts as 0) and the commission over all client
        /// services, while service id, pay id and properties come only from the current item.
        /// Example: inputs 100 and null with commissions 2 and 0 give PayAmount 100 and CommAmount
        /// 2. ToDictionary builds a new dictionary, so keys added later by ValidateNcp or StartNcp
        /// do not reach the service's own properties.
        /// </summary>
        public static InStartNcpArgs CreateInStartNcpArgs()
        {
            return new InStartNcpArgs()
            {
                PayAmount = ClientServiceManager.ClientServices.Sum(x => x.UserMoneyInput ?? 0),
                CommAmount = ClientServiceManager.ClientServices.Sum(x => x.CommissionByPaySum),
                PayMethodId = ClientServiceContext.PayMethod,
                ServiceId = ClientService.ServiceId,
                PayId = ClientService.GetPayId(),
                Props = ClientService.Properties.ToDictionary(pair => pair.Key, pair => (object)pair.Value),
                KioskLockNcp = ClientServiceManager.ClientServices.GetKioskLockNcps(),
            };
        }

        /// <summary>
        /// Uses 0 as the NCP id when the context holds none yet.
        /// </summary>
        public static InConfirmNcpArgs CreateInConfirmNcpArgs()
        {
            return new InConfirmNcpArgs()
            {
                NcpId = NcpContext.NCPId ?? 0,
                PayoutId = ClientService.PayoutId
            };
        }
        /// <summary>
        /// Shows the validation window at once and sends the request on a background thread. The
        /// caller returns before the reply arrives, and onSuccessCallback later runs on that
        /// background thread.
        /// </summary>
        public static void ValidateNcp(InValidateNcpArgs args, Action onSuccessCallback,
bool needCloseValidationWindow = true)
        {
            if (InValidationProcess)
            {
                Logger.Debug("Валідація NCP вже запущена.");
                return;
            }

            UIDispatcher.ShowValidationWindow();

            Run.OnBackgroundThread(() =>
            {
                try
                {
                    // Checked again on the worker, because another request may have started
                    // between the first check and this point.
                    if (InValidationProcess)
                    {
                        Logger.Debug("Валідація NCP вже запущена.");
                        return;
                    }

                    // Marks a request in progress; the finally block sets the event again whatever
                    // the outcome.
                    _validationInProgress.Reset();

                    Logger.InfoFormat("Валідація NCP {0}...", args);

                    // For POS-terminal payments the request carries the terminal serial, its
                    // pre-confirmation support as "1" or "0", and its library version when one is
                    // reported.
                    if (ClientServiceContext.PayMethod.PayMethodType() == PaymentMethodTypes.PosTerminal.GetId())
                    {
                        using (PosPaymentReceiver.Value)
                        {
                            args.Props["PosSerial"] = PosPaymentReceiver.Value.GetSerial();
                            args.Props["IsPreConfirmationSupported"] = PosPaymentReceiver.Value.IsPreConfirmationSupported ? "1" : "0";
                            if (!string.IsNullOrEmpty(PosPaymentReceiver.Value.LibVersion))
                            {
                                args.Props["LibVersion"] = PosPaymentReceiver.Value.LibVersion;
                            }
                        }
                    }

                    // The proxy is disposed when the block ends, also when the call throws.
                    using (var c = ModuleContext.ConnectionManager.PaymentsService)
                    {
                        var result = c.ValidateNcp(args);

                        Logger.InfoFormat("Результат валідації NCP: {0}", result);

                        // Message and data are stored before the result is checked, so the context
                        // holds the latest reply even on failure.
                        NcpContext.ClientMessage = result.ClientDisplayMessage;
                        NcpContext.DataResult = result.DataResult;

                        // Applies returned variables and any pay-limit overrides to the current
                        // service before success is decided.
                        SetVarsFromValidation(result.Vars);

                        if (result.Result)
                        {
                            // An id of 0 leaves the id from an earlier request in place.
                            if (result.NcpId != 0)
                            {
                                NcpContext.NCPId = result.NcpId;
                            }
                            NcpContext.PayMethod = result.PaymentMethod;
                            // When asked, waits for the validation ad and closes the dialog before
                            // handing over to the caller.
                            if (needCloseValidationWindow)
                            {
                                ModuleContext.ClientServiceManager.WaitValidationAd();
                                UIDispatcher.CloseDialogWindow();
                            }
                            onSuccessCallback();
                        }
                        else if (!string.IsNullOrEmpty(result.ClientDisplayMessage))
                        {
                            // The server's own text is shown together with its error flag.
                            UIDispatcher.ShowInfoMessageBox(result.ClientDisplayMessage, 20, true,
                                result.IsErrorMessage);
                        }
                        else
                        {
                            // Fallback when the server sent no text: message 1755, shown as a
                            // non-error.
                            UIDispatcher.ShowInfoMessageBox(1755, 20,
                                true, false);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure, from the POS reader or the service, ends with the generic
                    // validation error window.
                    Logger.Error(e.Message, e);
                    UIDispatcher.ShowValidationErrorMessage();
                }
                finally
                {
                    _validationInProgress.Set();
                }
            }, 2);
        }

        /// <summary>
        /// Unlike ValidateNcp, this runs on the calling thread and blocks until the reply is
        /// handled, so callers start it from a background thread. Every failure path also goes back
        /// to the previous page.
        /// </summary>
        protected static void StartNcp(InStartNcpArgs args, Action onSuccessCallback,
                                             bool needCloseValidationWindow = true)
        {
            if (InValidationProcess)
            {
                Logger.Debug("Валідація вже запущена.");
                return;
            }

            try
            {
                _validationInProgress.Reset();

                Logger.InfoFormat("Валидация рекзизитов {0}...", args);

                if (ClientServiceContext.PayMethod.PayMethodType() == PaymentMethodTypes.PosTerminal.GetId())
                {
                    using (PosPaymentReceiver.Value)
                    {
                        args.Props["PosSerial"] = PosPaymentReceiver.Value.GetSerial();
                        args.Props["IsPreConfirmationSupported"] = PosPaymentReceiver.Value.IsPreConfirmationSupported ? "1" : "0";
                        if (!string.IsNullOrEmpty(PosPaymentReceiver.Value.LibVersion))
                        {
                            args.Props["LibVersion"] = PosPaymentReceiver.Value.LibVersion;
                        }
                    }
                }

                using (var c = ModuleContext.ConnectionManager.PaymentsService)
                {
                    var result = c.StartNcp(args);

                    Logger.InfoFormat("Результат валидации: {0}", result);

                    // The id is always overwritten, even with 0 or on a failed reply.
                    NcpContext.NCPId = result.NcpId;
                    NcpContext.ClientMessage = result.ClientDisplayMessage;
                    NcpContext.DataResult = result.DataResult;

                    SetVarsFromValidation(result.Vars);

                    // Checked before the result flag. A reply with a different payment method
                    // therefore always ends in the catch block, even a failed one: it is logged,
                    // the previous page loads and the validation error window appears.
                    if (ClientServiceContext.PayMethod != result.PaymentMethod)
                    {
                        throw new Exception("Платежный метод поса в базе и на сервере различаются. (ClientServiceContext.PayMethod != result.PaymentMethod) " + $"({ClientServiceContext.PayMethod} != {result.PaymentMethod})");
                    }

                    if (result.Result)
                    {
                        if (ClientServiceContext.PayMethod.PayMethodType() == PaymentMethodTypes.PosTerminal.GetId())
                        {
                            // For POS terminals the reply's data result is kept as the
                            // PosMerchantId variable.
                            ClientServiceContext.AllVariables["PosMerchantId"] = NcpContext.DataResult;
                        }

                        // A follow-up step for the payment method can still stop the flow. The
                        // page then goes back, message 1755 is shown, and the finally block clears
                        // the in-progress flag.
                        if (!AfrterStartNcpTasks.AfterStartNcp(result.PaymentMethod))
                        {
                            WindowCommands.LoadPreviousPage.Execute(null);
                            UIDispatcher.ShowInfoMessageBox(1755, 20, true, false);
                            return;
                        }

                        NcpContext.PayMethod = result.PaymentMethod;
                        if (needCloseValidationWindow)
                        {
                            ModuleContext.ClientServiceManager.WaitValidationAd();
                            UIDispatcher.CloseDialogWindow();
                        }
                        onSuccessCallback();
                    }
                    else if (!string.IsNullOrEmpty(result.ClientDisplayMessage))
                    {
                        WindowCommands.LoadPreviousPage.Execute(null);
                        UIDispatcher.ShowInfoMessageBox(result.ClientDisplayMessage, 20, true, false);
                    }
                    else
                    {
                        WindowCommands.LoadPreviousPage.Execute(null);
                        UIDispatcher.ShowInfoMessageBox(1755, 20, true,
                                                        false);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                WindowCommands.LoadPreviousPage.Execute(null);
                UIDispatcher.ShowValidationErrorMessage();
            }
            finally
            {
                _validationInProgress.Set();
            }
        }

        /// <summary>
        /// Sends the confirm request without the in-progress guard and without navigation. A
        /// rejected confirm only shows the server's text or message 1756, and the callback runs
        /// only on success.
        /// </summary>
        protected static void ConfirmNcp(InConfirmNcpArgs args, Action onSuccessCallback)
        {
            try
            {
                using (var c = ModuleContext.ConnectionManager.PaymentsService)
                {
                    var result = c.ConfirmNcp(args);

                    if (result.Result)
                    {
                        onSuccessCallback();
                    }
                    else if (!string.IsNullOrEmpty(result.ClientDisplayMessage))
                    {
                        UIDispatcher.ShowTextMessageBox(result.ClientDisplayMessage, 20, true, false, true);
                    }
                    else
                    {
                        UIDispatcher.ShowTextMessageBox(1756, 20, true);
                    }
                }
            }
            catch (StatusCodeException e)
            {
                // A status-code failure is logged by message only, while any other exception is
                // logged with its details. Both show the validation error window.
                Logger.Error(e.Message);
                UIDispatcher.ShowValidationErrorMessage();
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                UIDispatcher.ShowValidationErrorMessage();
            }
        }


        /// <summary>
        /// Copies each returned variable into the client service (the current item unless one is
        /// passed), then derives the service's pay limits from three of those variables.
        /// </summary>
        private static void SetVarsFromValidation(System.Collections.Generic.ICollection<Variable> variables, IClientService service = null)
        {
            var cs = service ?? ClientServiceManager.CurrentItem;

            // With no variables, the service and its limits stay unchanged.
            if (variables.IsEmpty())
            {
                return;
            }

            foreach (var variable in variables)
            {
                cs[variable.Name, variable.VarType, variable.SortOrder, variable.KeyDislayValue, variable.Uid, variable.ShowOnlyOnFullDetails] = variable.Value;
            }

            var payMinOverride = variables.ValueFor<string>("pay_min_override");
            var payMaxOverride = variables.ValueFor<string>("pay_max_override")?.ToNullableDecimal();
            var payMaxClientBalance = variables.ValueFor<string>("client_pay_max_balance").ToNullableDecimal();

            // The lower of the two maxima wins when both are present, else whichever one exists.
            // Example: pay_max_override 5000 and client_pay_max_balance 1200 give 1200. If neither
            // is present the result is null and the old PayMax stays.
            decimal? payMax;
            if (payMaxOverride.HasValue && payMaxClientBalance.HasValue)
            {
                payMax = Math.Min(payMaxOverride.Value, payMaxClientBalance.Value);
            }
            else
            {
                payMax = payMaxOverride ?? payMaxClientBalance;
            }

            if (!string.IsNullOrEmpty(payMinOverride))
            {
                // CanValidate in the amount page reads PayMin and PayMax from cs.Service.Service,
                // so these overrides change which amounts it accepts.
                cs.Service.Service.PayMin = payMinOverride.ToNullableDecimal();
            }

            if (payMax.HasValue)
            {
                cs.Service.Service.PayMax = payMax;
            }
        }
        /// <summary>
        /// Allows only one status poll at a time. Inside the lock, WaitOne blocks a second caller
        /// until the earlier poll's cleanup sets the event, and the reset then claims the slot for
        /// this call. The poll runs on a new STA thread, so its callbacks run there.
        /// </summary>
        protected static void CheckNcpStatus(Action onSuccessCallback, Action onFailedCallback, Action onTimeoutCallback
                                           , TimeSpan? timeout = null)
        {
            lock (_checkNcp)
            {
                if (!_checkNcp.WaitOne())
                {
                    onFailedCallback?.Invoke();
                    return;
                }
                _checkNcp.Reset();
            }
            // A fresh stop event for each poll; the previous event is closed by its own cleanup,
            // which keeps its own reference.
            _exit = new ManualResetEvent(false);
            _checkNcpStatusPollerThread = new Thread(() => CheckNcpStatusPollerThread(onSuccessCallback, onFailedCallback, onTimeoutCallback, timeout));
            _checkNcpStatusPollerThread.SetApartmentState(ApartmentState.STA);
            _checkNcpStatusPollerThread.Start();
        }

        /// <summary>
        /// Polls until the service reports the NCP done, the timeout passes or the stop event is
        /// set. Each loop turn waits one second. The first check comes after that first second;
        /// later checks run 5 s apart during the first two minutes and 15 s apart after that.
        /// Example with the default 3 minutes: checks near 1 s, 6 s, 11 s and so on until about 2
        /// min, then every 15 s. The timeout callback fires on the first turn past 3 minutes.
        /// </summary>
        private static void CheckNcpStatusPollerThread(Action onSuccessCallback, Action onFailedCallback,
                                               Action onTimeoutCallback,
                                               TimeSpan? timeout = null)
        {
            timeout = timeout ?? TimeSpan.FromMinutes(3);
            var alarmTime = DateTime.Now.Add(timeout.Value);
            var checkTime = DateTime.Now;
            var steadyTimeMoment = DateTime.Now;
            var currentService = ModuleContext.ClientServiceManager.CurrentItem;
            // Pay id and NCP id are read once, so an NCP id that changes during the poll is not
            // picked up.
            var checkNcptArgs = new Garvifen.BusinessObjects.NonCashPayments.InCheckNcpArgs()
            {
                PayId = currentService.PayId,
                NcpId = NcpContext.NCPId
            };

            using (var proxy = ModuleContext.ConnectionManager.PaymentsService)
            {
                // No callback runs when the stop event ends the loop.
                while (!_exit.WaitOne(1000))
                {
                    if (DateTime.Now >= alarmTime)
                    {
                        onTimeoutCallback?.Invoke();
                        break;
                    }

                    if (DateTime.Now >= checkTime)
                    {
                        try
                        {
                            if (proxy.CheckNcpStatus(checkNcptArgs).NcpStatus)
                            {
                                onSuccessCallback?.Invoke();
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            // A failed check is logged, and polling continues after the next
                            // interval.
                            Logger.Error(e.Message, e);
                        }
                        checkTime = DateTime.Now < steadyTimeMoment.AddMinutes(2)
                            ? DateTime.Now.AddSeconds(5)
                            : DateTime.Now.AddSeconds(15);
                    }
                }
            }

            // Released by the cleanup once this poll is closed, so a waiting CheckNcpStatus can then start its poll.
            CloseNcpStatusPollerThread();
        }

        /// <summary>
        /// Captures the current poll's event and thread before switching threads, so the background
        /// cleanup works on the poll being closed. Setting the event stops the loop, a poller
        /// thread that is still alive is aborted, and the event is closed. The finally block
        /// reopens the poll slot in every case.
        /// </summary>
        private static void CloseNcpStatusPollerThread()
        {
            var exit = _exit;
            var pollerThread = _checkNcpStatusPollerThread;
            Run.OnBackgroundThread(() =>
            {
                try
                {
                    exit?.Set();

                    if (pollerThread != null && pollerThread.IsAlive)
                    {
                        pollerThread.Abort();
                    }

                    exit?.Close();
                }
                finally
                {
                    _checkNcp.Set();
                }

            }, 2);
        }
    }
}
