/*
 * API response that returns the paid payment batches as a sequence, alongside the response code.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.Client;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPayment
{
    public class PaidKoshikPaymentsResponse : BaseApiResponse
    {
        public IEnumerable<PaidPaymentBatch> PaymentBatches { get; set; }
    }
}
