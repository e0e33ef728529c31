/*
 * Reduces a collection of payments to one status code.
 */
using System.Collections.Generic;
using System.Linq;
using Garvifen.BusinessObjects.Payments;

namespace Utilities
{
    public static class PaymentsHelper
    {
        public static readonly int[] UnsuccessfulStatusCodes = new[]
        {
            16,
            17,
            21
        };

        public static int GetPaymentStatus(this IEnumerable<Payment> payments)
        {
            // Returns the unsuccessful code (16, 17 or 21) that occurs most often, with ties going
            // to the one seen first in the input. Returns 8 when the sequence is empty or no
            // payment carries one of those codes.
            return payments
                    .Where(x => x.StatusCodeId.HasValue && UnsuccessfulStatusCodes.Contains(x.StatusCodeId.Value))
                    .GroupBy(x => x.StatusCodeId)
                    .OrderByDescending(gp => gp.Count())
                    .Select(g => g.Key)
                    .FirstOrDefault()
                    .GetValueOrDefault(8);
        }
    }
}
