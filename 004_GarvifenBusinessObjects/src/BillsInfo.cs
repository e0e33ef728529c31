namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// A count of bills of one denomination (and currency) in a cassette or a payout store.
    /// </summary>
    public class BillsInfo
    {
        public decimal Denomination { get; set; }

        public int BillsCount { get; set; }

        public Currency Currency { get; set; }

        public int BillTypeId { get; set; }

        public bool Fake { get; set; }

        public bool IsInPayout { get; set; }

        public int? UnsuccessfulTries { get; set; }
    }
}
