using System;
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.CashBalance
{
    /// <summary>
    /// Cash held by a cassette at one moment: as the database counts it and as the payout validator reports it.
    /// </summary>
    public class CashBalanceSnapshot
    {
        public long Id { get; set; }

        public int KioskId { get; set; }

        public long CassetteID { get; set; }

        public decimal DBStackerAmount { get; set; }

        public decimal? DBPayoutAmount { get; set; }

        public decimal? PayoutValidatorAmount { get; set; }

        public DateTime TimeStamp { get; set; }

        public DateTime? TimeSent { get; set; }

        public List<DenominatonSnapshot> DBPayoutDenominations { get; set; }

        public List<DenominatonSnapshot> PayoutValidatorDenominations { get; set; }
    }
}
