using System.Collections.Generic;

namespace Garvifen.BusinessObjects.NonCashPayments
{
    /// <summary>
    /// A service already paid in cash within the current session, sent with a validation request.
    /// </summary>
    public class PaidService
    {
        public long PayId { get; set; }

        public int ServiceId { get; set; }

        public decimal PayAmount { get; set; }

        public decimal ClientCommAmount { get; set; }

        public Dictionary<string, string> Props { get; set; }
    }
}
