/*
 * Forward steps wait for full-name confirmation, and the sequence is chosen on each read by
 * service count and the multi-service flag. A payout service coming from the cash-out card number
 * page is treated as standing on index 0. Its next page is therefore the second entry of the
 * sequence.
 */
using System;
using System.Linq;

namespace Dispatcher.Helpers.Router
{
    /// <summary>
    /// Router for WelvitoCard payments. The one-service flow has an extra amount entry page between
    /// card number and details.
    /// </summary>
    class WelvitoCardNavigationRouter : PaymentMethodNavigationRouter
    {
        string[] OneServicePageOrder => new[] { "NCP/WelvitoCardNumberEnter", "NCP/OneServiceAmountEnter", "NCP/CheckingDetailsOfSeveralServicesWELVITOPayments", "NCP/WelvitoSMSConfirm" };
        string[] MultiServicePageOrder => new[] { "NCP/WelvitoCardNumberEnter", "NCP/CheckingDetailsOfSeveralServicesWELVITOPayments", "NCP/WelvitoSMSConfirm" };

        /// <summary>
        /// Pages outside both sequences that count as the first page, but only for payout services.
        /// </summary>
        string[] _startPages = new[] { "Cashout/WelvitoCashout/WelvitoCardNumberEnter" };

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
            UIDispatcher.CheckIfYouNeedConfirmFullName(() =>
            {
                if (!PageOrder.Any())
                {
                    throw new Exception($"{GetType()} PageOrder is empty");
                }

                //страница, с которой пришли
                var idx = Array.IndexOf(PageOrder, currentPage);

                // Example: a payout service on "Cashout/WelvitoCashout/WelvitoCardNumberEnter"
                // gets idx 0, so a single service moves to "NCP/OneServiceAmountEnter". From the
                // same page, a non-payout service keeps -1 and loads "NCP/WelvitoCardNumberEnter".
                if (Dispatcher.Context.ModuleContext.ClientServiceManager.CurrentItem.IsPayoutService 
                    && idx == -1 
                    && _startPages.Contains(currentPage))
                {
                    idx = 0;
                }

                if (idx == PageOrder.Length - 1)
                {
                    throw new ArgumentException($"Current page ({idx}) is last. Page order = ({string.Join(",", PageOrder)})");
                }

                UIDispatcher.LoadPage(PageOrder[idx + 1]);
            });
        }

        public override void LoadPrevPage(string currentPage)
        {
            if (!PageOrder.Any())
            {
                throw new Exception($"{GetType()} PageOrder is empty");
            }

            var idx = Array.IndexOf(PageOrder, currentPage);
            // Both the first page (0) and an unknown page (-1) fail this test and go to the
            // default page.
            if (idx > 0)
            {
                UIDispatcher.LoadPage(PageOrder[idx - 1]);
            }
            else
            {
                UIDispatcher.LoadDefaultPage();
            }
        }
    }
}
