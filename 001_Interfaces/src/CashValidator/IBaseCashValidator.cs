namespace Interfaces.CashValidator
{
    /// <summary>
    /// What every bill acceptor offers: whether it is taking money in, and the answer to a bill
    /// held in escrow.
    /// </summary>
    public interface IBaseCashValidator
    {
        /// <summary>
        /// A bill is being taken in (accepted, stacked, returned or rejected).
        /// </summary>
        bool IsReceivingMoney { get; }

        /// <summary>
        /// Taking money in, or holding a bill.
        /// </summary>
        bool IsBusy { get; }

        /// <summary>
        /// Stack the bill held in escrow.
        /// </summary>
        void StackBill();

        /// <summary>
        /// Give the bill held in escrow back to the customer.
        /// </summary>
        void ReturnBill();
    }
}
