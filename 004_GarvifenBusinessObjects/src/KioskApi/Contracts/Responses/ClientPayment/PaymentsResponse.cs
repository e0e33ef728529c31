/*
 * Returns a list of payments together with a verification check result, which is itself a full API
 * response with its own code.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
using Garvifen.BusinessObjects.Payments;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPayment
{
    public class PaymentsResponse : BaseApiResponse
    {
        public List<Payment> Payments { get; set; }

        public VerificationCheckDataResult Verification { get; set; }
    }
}
