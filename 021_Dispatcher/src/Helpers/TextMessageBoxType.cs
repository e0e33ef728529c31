namespace Dispatcher.Helpers
{
    /// <summary>
    /// Messages about the payment that UIDispatcher.ShowTextMessageBox shows with its own text.
    /// CashMaxValue: the cash to receive is not all in yet.
    /// </summary>
    public enum TextMessageBoxType
    {
        CashMaxValue
    }
}
