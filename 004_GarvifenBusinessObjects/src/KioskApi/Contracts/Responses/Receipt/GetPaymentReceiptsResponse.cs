/*
 * API response returning a list of payment receipts, each with a print flag, payment id and text.
 */
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Receipt
{
    using Garvifen.BusinessObjects.KioskApi.Data.Receipt;

    public class GetPaymentReceiptsResponse: BaseApiResponse
    {
        public List<PaymentReceipt> PaymentReceipts { get; set; }
    }
}
