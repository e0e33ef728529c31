namespace Dispatcher.Helpers.Router
{
    /// <summary>
    /// Moves between the pages of a payment method's flow (RouterFactory picks the router by the
    /// payment method's type).
    /// </summary>
    interface IPaymentMethodNavigationRouter
    {
        void LoadNextPage(string currentPage);

        void LoadPrevPage(string currentPage);
    }
}
