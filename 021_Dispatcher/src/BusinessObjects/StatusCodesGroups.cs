using System.Collections.Generic;
using Utilities;

namespace Dispatcher.BusinessObjects
{
    /// <summary>
    /// Groups of the server's payment status codes (Payment.StatusCodeId).
    /// </summary>
    public static class StatusCodesGroups
    {
        /// <summary>
        /// A payment closed with one of these codes was not carried out (the unsuccessful codes),
        /// so its money may be refunded.
        /// </summary>
        public static readonly HashSet<int> CancelStatusCodes = new HashSet<int>(PaymentsHelper.UnsuccessfulStatusCodes);
    }
}
