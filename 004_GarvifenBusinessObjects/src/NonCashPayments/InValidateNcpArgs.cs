using System.Collections.Generic;

namespace Garvifen.BusinessObjects.NonCashPayments
{
    /// <summary>
    /// Validation of a non-cash payment (NCP) or payout before it starts.
    /// </summary>
    public class InValidateNcpArgs
    {
        public decimal PayAmount { get; set; }
        public decimal CommAmount { get; set; }
        public int PayMethodId { get; set; }
        public int ServiceId { get; set; }
        public long PayId { get; set; }
        public long PayoutId { get; set; }
        public Dictionary<string, string> Props { get; set; }
    }
}
