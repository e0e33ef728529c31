using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects.Payouts;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// A bill cassette of the validator (CASSETTES row) with the bills it holds.
    /// </summary>
    public class Cassette
    {
        public long CassetteID { get; set; }

        public List<BillMoveHistory> BillMoveHistory { get; set; }

        public DateTime TimeInstalled { get; set; }

        /// <summary>
        /// Null means no removal time is recorded; RemovedBy is null in the same way.
        /// </summary>
        public DateTime? TimeRemoved { get; set; }

        public int Capacity { get; set; }

        public int? RemovedBy { get; set; }

        public bool IsPartialEncashment { get; set; }

        /// <summary>
        /// BillsInfos and PayoutBillsInfos are separate lists, and both stay null unless a caller
        /// fills them.
        /// </summary>
        public List<BillsInfo> BillsInfos { get; set; }

        public List<BillsInfo> PayoutBillsInfos { get; set; }

        public CassetteRefill CassetteRefill { get; set; }

        public PayoutBillsInfo PayoutInfo { get; set; }
    }
}
