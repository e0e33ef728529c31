/*
 * Carries the payments found for an entered number, together with their verification result, from
 * the payment lookup to the PaymentInfoResult and ErrorPaymentInfoResult pages.
 */
using System.Collections.Generic;
using Dispatcher.Controls;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
using Garvifen.BusinessObjects.Payments;

namespace Dispatcher.Xaml.InfoPages.ParameterModels
{
    /// <summary>
    /// PaymentInfoResult.xaml parameter model
    /// </summary>
    public class PaymentInfoResultModel : IPageParameter
    {
        public List<Payment> Payments { get; set; }

        public VerificationCheckDataResult Verification { get; set; }
    }
}
