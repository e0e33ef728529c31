using System.Collections.Generic;
using Dispatcher.Commands;
using Dispatcher.Controls;
using Garvifen.BusinessObjects.Payments;

namespace Dispatcher.Xaml.MultiplyServices.ParameterModels
{
    /// <summary>
    /// Parameter of the "MultiplyServices/PaymentSummary" page: the payments whose receipts are
    /// shown or printed, and which copy of the receipt it is.
    /// </summary>
    public class PrintPaymentsModel : IPageParameter
    {
        public List<Payment> Payments { get; set; }

        public CheckType CheckType { get; set; }

        /// <summary>
        /// True when the summary is opened from the payment info (receipt lookup) pages.
        /// </summary>
        public bool IsPaymentInfo { get; set; }
    }
}
