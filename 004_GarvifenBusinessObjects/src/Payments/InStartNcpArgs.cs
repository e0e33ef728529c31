using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Payments
{
    /// <summary>
    /// Start of a non-cash payment (NCP) on the server.
    /// </summary>
    public class InStartNcpArgs
    {
        public decimal PayAmount { get; set; }
        public decimal CommAmount { get; set; }
        public int PayMethodId { get; set; }
        public int ServiceId { get; set; }
        public long? PayId { get; set; }

        /// <summary>
        /// The payout the non-cash payment belongs to (a cash-out started by this payment).
        /// </summary>
        public long? PayoutId { get; set; }
        public Dictionary<string, object> Props { get; set; }

        /// <summary>
        /// Kiosk locks paid by this non-cash payment.
        /// </summary>
        public List<long> KioskLockNcp { get; set; }
    }
}
