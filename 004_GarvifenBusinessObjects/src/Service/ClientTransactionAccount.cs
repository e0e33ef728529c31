namespace Garvifen.BusinessObjects.Service
{
    /// <summary>
    /// A client's account in one currency, with its balance and the cash put in during the
    /// current transaction.
    /// </summary>
    public class ClientTransactionAccount
    {
        public Currency Currency { get; set; }

        public decimal ClientCurrentBalance { get; set; }

        public decimal ClientTransactionCashSum { get; set; }
    }
}
