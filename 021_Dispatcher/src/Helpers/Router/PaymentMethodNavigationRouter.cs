/*
 * Base router for flows that are a fixed, ordered array of page paths supplied by a subclass
 * through PageOrder. Next loads the following entry and previous loads the preceding one, or the
 * default page from the first. Both throw on an empty order, and next also throws on the last
 * page.
 */
using System;
using System.Linq;

namespace Dispatcher.Helpers.Router
{
    abstract class PaymentMethodNavigationRouter: IPaymentMethodNavigationRouter
    {
        protected abstract string[] PageOrder { get; }

        public virtual void LoadNextPage(string currentPage)
        {
            if (!PageOrder.Any())
            {
                throw new Exception($"{GetType()} PageOrder is empty");
            }

            //страница, с которой пришли
            var idx = Array.IndexOf(PageOrder, currentPage);

            if (idx == PageOrder.Length - 1)
            {
                throw new ArgumentException(
                    $"Current page ({idx}) is last. Page order = ({string.Join(",", PageOrder)})");
            }

            UIDispatcher.LoadPage(PageOrder[idx + 1]);
        }

        public virtual void LoadPrevPage(string currentPage)
        {
            if (!PageOrder.Any())
            {
                throw new Exception($"{GetType()} PageOrder is empty");
            }

            var idx = Array.IndexOf(PageOrder, currentPage);
            // Going back from the first page leaves the flow for the default page.
            if (idx != 0)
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
