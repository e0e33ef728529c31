namespace Dispatcher.Controls
{
    /// <summary>
    /// Marks a page on which banknotes are being received (MoneyReceivePage).
    /// </summary>
    public interface IMoneyReceivePage
    {
    }
}
