/*
 * Routes the cash flow forward to a receive page after a client verification step, and backward
 * through the window's previous-page command. A multi-service flow loads the multi-service receive
 * page, and a single service loads the one-service page. Before the multi-service page, each
 * delivery service is swapped with the manager's last item, and its user cash and input amounts
 * are cleared when its price is not fixed.
 */
using log4net;

namespace Dispatcher.Helpers.Router
{
    class CashNavigationRouter : IPaymentMethodNavigationRouter
    {
        public void LoadNextPage(string currentPage)
        {
            // The routing runs inside the verification callback, so no page loads until that check
            // calls it.
            UIDispatcher.CheckIfYouNeedToVerifyClient(() =>
            {
                // When BeforeRouterNext returns true, this router loads no page.
                if(UIDispatcher.BeforeRouterNext())
                    return;

                // More than one service, or the multi-service flag even with a single service,
                // selects the multi-service page.
                if (Context.ModuleContext.ClientServiceManager.ClientServices.Count > 1 || Context.ModuleContext.ClientServiceContext.IsMultiService)
                {
                    for (int i = 0; i < Context.ModuleContext.ClientServiceManager.ClientServices.Count; i++)
                    {
                        if (Context.ModuleContext.ClientServiceManager.ClientServices[i].IsDelivery)
                        {
                            // Fixed-price deliveries keep their amounts; only free-price ones are
                            // reset.
                            if (!Context.ModuleContext.ClientServiceManager.ClientServices[i].IsFixedPrice)
                            {
                                Context.ModuleContext.ClientServiceManager.ClientServices[i].UserMoneyCash = null;
                                Context.ModuleContext.ClientServiceManager.ClientServices[i].UserMoneyInput = null;
                            }
                            // A delivery item already at the last index is not swapped.
                            if (i != Context.ModuleContext.ClientServiceManager.LastItemIndex)
                            {
                                var temp = Context.ModuleContext.ClientServiceManager.ClientServices[i];
                                var last = Context.ModuleContext.ClientServiceManager.LastItem;
                                Context.ModuleContext.ClientServiceManager.ClientServices[i] = last;
                                Context.ModuleContext.ClientServiceManager.LastItem = temp;
                            }
                        }
                    }
                    UIDispatcher.LoadPage("MultiplyServices/MultiplyServicesReceive");
                    return;
                }
                UIDispatcher.LoadPage("MultiplyServices/OneServiceReceive");
            }, null);
        }

        /// <summary>
        /// Ignores currentPage and relies on the window's own page history.
        /// </summary>
        public void LoadPrevPage(string currentPage)
        {
            Commands.WindowCommands.LoadPreviousPage.Execute(null);
        }
    }
}
