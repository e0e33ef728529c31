/*
 * Navigates QR payment and QR cash-out flows through an ordered array of page paths. The array is
 * chosen on each call from the current service's entry page, its payment method and the service
 * count. Forward steps run inside the NCP client verification callback and load the next entry.
 * Backward steps load the previous entry, or the default page from the first page or from a page
 * outside the sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvifen.BusinessObjects.Payments;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Helpers.Router
{
    class City24QrNavigationRouter: PaymentMethodNavigationRouter
    {
        private const string MonoOrderPagesKey = "Monobank";

        /// <summary>
        /// Keyed by an entry page path or by MonoOrderPagesKey; each value is the full ordered page
        /// sequence of one cash-out flow.
        /// </summary>
        static Dictionary<string, string[]> _startPages = new Dictionary<string, string[]>{
            {"Cashout/QrCashout/MobilePhoneEnter", new []{"Cashout/QrCashout/MobilePhoneEnter", "NCP/EnterCashOutAmountPage", "Cashout/QrCashout/QrConfirmCashout","Cashout/CashoutPage"} },
            {MonoOrderPagesKey, new []{"Cashout/GeneralPages/CardNumberEnterPge", "NCP/EnterCashOutAmountPage", "Cashout/MonoQrCashout/MonoQrCashoutPage","Cashout/CashoutPage"} }
        };

        static string[] OneServicePageOrder = { "NCP/OneServiceAmountEnter", "NCP/QrConfirm" };

        static string[] MultiServicePageOrder = { "NCP/CheckingDetailsOfSeveralServicesQRPayments", "NCP/PaymentOfSeveralPaymentsByQrMethod" };

        static string[] OneServiceZalletiaPageOrder = { "NCP/OneServiceAmountEnter", "NCP/ZalletiaNetwork/ZalletiaNetworkQrComfirm" };

        static string[] OneServiceMonoQrPageOrder = { "NCP/OneServiceAmountEnter", "NCP/MonoQrAcquiring/MonoQrAcquiringConfirmPage" };

        static string[] OneServiceQrNbuPageOrder = { "NCP/OneServiceAmountEnter", "NCP/QrNbu/SelectBank" };

        /// <summary>
        /// Payment method ids that select the Monobank cash-out sequence even when the entry page
        /// is not a key of _startPages.
        /// </summary>
        static int[] MonoPayMethodsTypes = new int[]
        {
            PaymentMethod.MonoPayQrCashout.GetId()
        };

        /// <summary>
        /// Used only as the final fallback of GetPageOrder. Zero services, several services or the
        /// multi-service flag give the multi-service order.
        /// </summary>
        protected override string[] PageOrder
        {
            get
            {
                if (Dispatcher.Context.ModuleContext.ClientServiceManager.ClientServices.Count != 1 || Dispatcher.Context.ModuleContext.ClientServiceContext.IsMultiService)
                {
                    return MultiServicePageOrder;
                }
                else
                {
                    return OneServicePageOrder;
                }
            }
        }


        public override void LoadNextPage(string currentPage)
        {
            UIDispatcher.NcpCheckIfYouNeedToVerifyClient(() =>
            {
                // The sequence is chosen when the callback runs, not when LoadNextPage is called.
                var startPage = GetPageOrder();

                if (!startPage.Any())
                {
                    throw new Exception($"{GetType()} PageOrder is empty");
                }

                //страница, с которой пришли
                var idx = Array.IndexOf(startPage, currentPage);

                // The last page of a sequence has no next step and is treated as an error rather
                // than wrapping around.
                if (idx == startPage.Length - 1)
                {
                    throw new ArgumentException($"Current page ({idx}) is last. Page order = ({string.Join(",", PageOrder)})");
                }

                UIDispatcher.LoadPage(startPage[idx + 1]);

            }, null);

        }

        public override void LoadPrevPage(string currentPage)
        {
            var startPage = GetPageOrder();

            if (!startPage.Any())
            {
                throw new Exception($"{GetType()} PageOrder is empty");
            }

            var idx = Array.IndexOf(startPage, currentPage);
            // Going back from the first page of the sequence, or from a page outside it, returns
            // to the default page.
            if (idx > 0)
            {
                UIDispatcher.LoadPage(startPage[idx - 1]);
            }
            else
            {
                UIDispatcher.LoadDefaultPage();
            }

        }

        /// <summary>
        /// Branches are tried in order and the first match wins. An entry page key beats
        /// everything: EntryPage "Cashout/QrCashout/MobilePhoneEnter" selects its cash-out sequence
        /// whatever the payment method.
        /// </summary>
        private string[] GetPageOrder()
        {
            string[] startPage;
            if (_startPages.ContainsKey(Dispatcher.Context.ModuleContext.ClientServiceManager.CurrentItem.EntryPage))
            {
                startPage = _startPages[Dispatcher.Context.ModuleContext.ClientServiceManager.CurrentItem.EntryPage];
            }
            else if (MonoPayMethodsTypes.Any(x => x == Dispatcher.Context.ModuleContext.ClientServiceManager.CurrentItem.PaymentMethod))
            {
                startPage = _startPages[MonoOrderPagesKey];
            }
            else if (Dispatcher.Context.ModuleContext.ClientServiceManager.ClientServices.Count == 1 &&
                PaymentMethod.ZalletiaOuterPage.GetId() == Dispatcher.Context.ModuleContext.ClientServiceManager.CurrentItem.PaymentMethod)
            {
                startPage = OneServiceZalletiaPageOrder;
            }
            else if (Dispatcher.Context.ModuleContext.ClientServiceManager.ClientServices.Count == 1 &&
                     PaymentMethod.MonoPayQrAcquiring.GetId() == Dispatcher.Context.ModuleContext.ClientServiceManager.CurrentItem.PaymentMethod)
            {
                startPage = OneServiceMonoQrPageOrder;
            }
            else if (Dispatcher.Context.ModuleContext.ClientServiceManager.ClientServices.Count == 1 &&
                     PaymentMethod.NStandardQr.GetId() == Dispatcher.Context.ModuleContext.ClientServiceManager.CurrentItem.PaymentMethod)
            {
                startPage = OneServiceQrNbuPageOrder;
            }
            else
            {
                startPage = PageOrder;
            }
            return startPage;
        }
    }
}
