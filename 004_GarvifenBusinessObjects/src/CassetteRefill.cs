using System;
using System.Collections.Generic;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Cash put into a cassette by the collector (CASSETTE_REFILLS row).
    /// </summary>
    public class CassetteRefill
    {
        public long CassId { get; set; }

        public decimal Amount { get; set; }

        public DateTime RegDate { get; set; }

        public List<BillsInfo> RefillBills { get; set; }
    }
}
