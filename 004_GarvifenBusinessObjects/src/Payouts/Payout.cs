/*
 * Holds one cash payout as stored: service, requested and dispensed amounts, open, close and send
 * times, status code, and the cassette and bills it came from.
 */
using System;
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Payouts
{
    /// <summary>
    /// A cash payout to the client (PAYOUTS row) with the bills given out.
    /// </summary>
    public class Payout
    {
        public long PayoutId { get; set; }

        public DateTime TimeOpened { get; set; }

        public DateTime? TimeClosed { get; set; }

        public DateTime? TimeSent { get; set; }

        public int? StatusCodeId { get; set; }

        public int ServiceId { get; set; }

        public string Properties { get; set; }

        public int? NcpId { get; set; }

        public decimal PayoutAmount { get; set; }

        public decimal DispensedAmount { get; set; }

        public Cassette Cassette { get; set; }

        /// <summary>
        /// One entry per denomination given out; each PayoutBillInfo repeats this payout's id.
        /// </summary>
        public List<PayoutBillInfo> PayoutBills { get; set; }
    }
}
