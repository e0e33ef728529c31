using System.Collections.Generic;
using Garvifen.BusinessObjects.CashBalance;

namespace Garvifen.BusinessObjects.Payouts
{
    /// <summary>
    /// Bills in the payout box of a cassette, as counted by the database and by the validator.
    /// </summary>
    public class PayoutBillsInfo
    {
        public decimal? PayoutDbBillsSum { get; set; }

        public List<DenominatonSnapshot> PayoutDbBills { get; set; }

        public decimal? PayoutBillsSum { get; set; }

        public List<DenominatonSnapshot> PayoutBills { get; set; }
    }
}
