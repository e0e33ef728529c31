namespace Dispatcher.BusinessObjects
{
    /// <summary>
    /// Text ids (translated by LanguageContext) of the answers a non-cash payment's status check can end with.
    /// </summary>
    public static class StatusCodes
    {
        /// <summary>
        /// The cash-out was refused: "Видача готівки не доступна!", the text the cash-out amount page shows
        /// for the same refusal (EnterCashOutAmountPageViewModel).
        /// </summary>
        public const int PayoutNotAllowed = 2828;
    }
}
