/*
 * Record of a key, optional numeric and localized UIDs, an optional priority and an optional
 * full-details-only flag.
 */
namespace Garvifen.BusinessObjects
{
    public class PaymentDetailsDictionaryInfo
    {
        public string Key { get; set; }

        public int? Uid { get; set; }

        public string LocalizedUid { get; set; }

        public int? Priority { get; set; }

        public bool? ShowOnlyOnFullDetails { get; set; }
    }
}
