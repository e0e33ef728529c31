/*
 * Routes POS card payments through a two-page sequence chosen on each read by service count and
 * the multi-service flag. Forward steps wait for full-name confirmation and then use the base
 * class step logic. Backward steps ignore the sequence and use the window's previous-page command.
 */
namespace Dispatcher.Helpers.Router
{
    class PosNavigationRouter : PaymentMethodNavigationRouter
    {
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
        /// <summary>
        /// Expression-bodied, so each read of PageOrder builds a new array.
        /// </summary>
        string[] OneServicePageOrder => new[] { "NCP/OneServiceAmountEnter", "NCP/PosPay" };
        string[] MultiServicePageOrder => new[] { "NCP/CheckingDetailsOfSeveralPOSPayments", "NCP/PaymentOfSeveralPaymentsByPos" };

        public override void LoadNextPage(string currentPage)
        {
            UIDispatcher.CheckIfYouNeedConfirmFullName(() =>
            {
                // Runs only when the full-name confirmation check invokes this callback.
                base.LoadNextPage(currentPage);
            });
        }

        /// <summary>
        /// Загружает предыдущую страницу.
        /// </summary>
        /// <param name="currentPage"></param>
        public override void LoadPrevPage(string currentPage)
        {
            Commands.WindowCommands.LoadPreviousPage.Execute(null);
        }
    }
}
