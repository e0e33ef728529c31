/*
 * Returns all client templates; PaymentTemplateInfo beside it holds a row count and a sequence of
 * string-to-string dictionaries.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.Client;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPaymentTemplate
{
    public class GetAllPaymentTemplatesResponse : BaseApiResponse
    {
        public IEnumerable<ClientTemplate> ClientTemplates { get; set; }
    }

    public class PaymentTemplateInfo
    {
        public int Rows { get; set; }
        public IEnumerable<Dictionary<string, string>> PaymentTemplatesInfo { get; set; }
    }
}
