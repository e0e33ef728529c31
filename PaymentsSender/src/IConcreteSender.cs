using Garvifen.TerminalServer.PaymentsService;

namespace PaymentsSender
{
    /// <summary>
    /// Sends one kind of stored item (cash payment, non-cash payment, payout) to the server.
    /// </summary>
    public interface IConcreteSender<TItem, TId>
    {
        /// <summary>
        /// The stored item of that id, or null when there is none to send.
        /// </summary>
        TItem GetItemToSend(TId id);

        /// <summary>
        /// The next stored item not sent yet, leaving out the failed ids; null when none is left.
        /// </summary>
        TItem GetNextItemToSend(string[] failedIds);

        TId GetId(TItem item);

        /// <summary>
        /// Delivers the item and marks it sent; false when the delivery failed.
        /// </summary>
        bool SendItem(TItem item, IPaymentsService service);
    }
}
