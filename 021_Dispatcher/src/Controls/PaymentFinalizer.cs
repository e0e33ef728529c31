/*
 * Single shared object that closes the current payment receive session and opens a summary page.
 * On the receiver's OnNeedFinalizePayments event it runs a forced CompleteReceiveAndLoadFinalPage,
 * and on the client service manager's ContextCleared event it clears ValidatorClosed. Finalizing
 * completes the receive and maps client services to Payment objects. It then attaches receipts by
 * PayId and loads either PaymentSummary or PaymentSummaryError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Dispatcher.Xaml.MultiplyServices.ParameterModels;
using log4net;
using Garvifen.BusinessObjects.KioskApi.Data.Receipt;
using Garvifen.BusinessObjects.Payments;

namespace Dispatcher.Controls
{
    public class PaymentFinalizer : IDisposable
	{   
        private static readonly ILog Logger = LogManager.GetLogger(nameof(PaymentFinalizer));
        /// <summary>
        /// Lazy creation means the event subscriptions in the constructor happen on first access to
        /// Instance.
        /// </summary>
        private static readonly Lazy<PaymentFinalizer> _instance = new Lazy<PaymentFinalizer>(() => new PaymentFinalizer());
        public bool ValidatorClosed;
        /// <summary>
        /// Guards CompleteReceiveAndLoadFinalPage: a call made while one is in progress returns at
        /// once; the finally block clears it again.
        /// </summary>
        protected static volatile bool InFinalizeProcess = false;
        public static PaymentFinalizer Instance { get { return _instance.Value; } }

        private PaymentFinalizer()
        {
            // Handlers are attached only if the receiver's invocation count reports no subscribers
            // to OnNeedFinalizePayments yet.
            if(ModuleContext.PaymentsReceiver.OnNeedFinalizePaymentsInvocationCount == 0)
            {
                ModuleContext.PaymentsReceiver.OnNeedFinalizePayments += PaymentsReceiver_OnNeedFinalizePayments;
                ModuleContext.ClientServiceManager.ContextCleared += ClientServiceManager_ContextCleared;
            }                
        }

        private void ClientServiceManager_ContextCleared(object sender, EventArgs e)
        {
            ResetState();
        }

        private void PaymentsReceiver_OnNeedFinalizePayments(object sender, EventArgs e)
        {
            CompleteReceiveAndLoadFinalPage(true);
        }

        public bool CompleteReceive(bool force = false)
        {
            // When the validator is marked closed, only a forced call reaches the receiver.
            if (ValidatorClosed && !force)
                return false;

			try
			{
				// A missing receiver or any exception yields false; the exception message is
				// logged.
				return ModuleContext.PaymentsReceiver?.CompleteReceive(force) ?? false;
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message);
				return false;
			}
        }

        public void CompleteReceiveAndLoadFinalPage(bool force)
        {
            if (InFinalizeProcess)
                return;
            InFinalizeProcess = true;
            try
            {
                var completedSuccessfully = CompleteReceive(force);
                // Only client services with a non-zero PayID become payments, and the list is
                // built before the success check, so both summary pages get the same payments.
                var payments = Mapper.Map<IEnumerable<Interfaces.ClientService.IClientService>, IEnumerable<Payment>>(ModuleContext.ClientServiceManager.ClientServices).Where(p => p.PayID != 0).ToList();
                if (completedSuccessfully)
                {
                    // Receipts are requested for every client service's PayId and matched back by
                    // PayId; a payment with no matching receipt gets a null Receipt and printing
                    // disallowed.
                    var receipts = ModuleContext.PaymentsReceiver.GetPaymentCheck(ModuleContext.ClientServiceManager.ClientServices.Select(cs => cs.PayId).ToArray());
                    // A successful receive whose receipt lookup returns null still ends on the
                    // error summary page.
                    if (receipts != null)
                    {
                        payments.ForEach(p =>
                        {
                            var receipt = receipts.FirstOrDefault(r => r.PayId == p.PayID);
                            p.Receipt = receipt?.Receipt;
                            p.ReceiptPrintingAllowed = receipt?.AllowPrint ?? false;
                        });
                        ModuleContext.ClientServiceManager.WaitValidationAd();
                        UIDispatcher.LoadPage<PrintPaymentsModel>("MultiplyServices/PaymentSummary", new PrintPaymentsModel { CheckType = CheckType.Original, Payments = payments });
                        return;
                    }
                }
                ModuleContext.ClientServiceManager.WaitValidationAd();
                UIDispatcher.LoadPage<PrintPaymentsModel>("MultiplyServices/PaymentSummaryError", new PrintPaymentsModel { CheckType = CheckType.Original, Payments = payments });
            }
            finally
            {
                // Cleared in finally so an exception during mapping or page loading does not block
                // later finalizations.
                InFinalizeProcess = false;
            }
        }

        public void ResetState()
        {
            ValidatorClosed = false;
        }

        public void Dispose()
        {
            if (ModuleContext.PaymentsReceiver.OnNeedFinalizePaymentsInvocationCount == 0)
            {
                ModuleContext.PaymentsReceiver.OnNeedFinalizePayments -= PaymentsReceiver_OnNeedFinalizePayments;
                ModuleContext.ClientServiceManager.ContextCleared -= ClientServiceManager_ContextCleared;
            }
        }
    }
}
