/*
 * Pairs a payment with its one-based position in the list.
 */
using Garvifen.BusinessObjects.Payments;

namespace Dispatcher.Controls
{
    public class PaymentItem
    {
        public int Number { get; set; }
        public Payment Payment { get; set; }
    }
}
