/*
 * One SMS record: id, phone number, text, registration date, an optional sending date and type id,
 * a guid, and an optional front operation id.
 */
using System;

namespace Garvifen.BusinessObjects.KioskApi.Data
{
    public class SmsData
    {
        public int SmsId { get; set; }
        public string PhoneNumber { get; set; }
        public string SmsText { get; set; }
        public DateTime? SendingDate { get; set; }
        public DateTime RegDate { get; set; }
        public int? SmsTypeId { get; set; }
        public Guid Guid { get; set; }
        public decimal? FrontOperationId { get; set; }
    }
}
