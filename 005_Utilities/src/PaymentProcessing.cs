/*
 * Holds the process-wide payment receiver state and combines it with the resolved POS payment
 * manager into one IsBusy flag.
 */
using Interfaces.PosTerminal;
using System.Security.Cryptography.X509Certificates;
using Garvifen.BusinessObjects.PR;

namespace Utilities
{
    public static class PaymentProcessing
    {
        private static readonly IPosPaymentManager PosPaymentManager;

        public static PrState PaymentReceiverState {  get; set; }

        public static bool IsBusy
        {
            get
            {
                // While the cash side is not initialized, is initializing or has failed, the POS
                // manager's own IsBusy decides, and it is false if no manager was resolved. Every
                // other state counts as busy.
                return PaymentReceiverState == PrState.CashIsNotInit ||
                       PaymentReceiverState == PrState.CashInitInProgress ||
                       PaymentReceiverState == PrState.CashInitError
                    ? PosPaymentManager?.IsBusy ?? false
                    : true;
            }
        }

        static PaymentProcessing()
        {
            PosPaymentManager = DependencyManager.Resolve<IPosPaymentManager>();
            PaymentReceiverState = PrState.CashIsNotInit;
        }
    }
}
