/*
 * Request for live field values of a verification: the optional verification id, current page
 * properties, a key and a filter string.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Verification
{
    public class VerificationLiveFieldsRequest
    {
        public long? VerificationId { get; set; }
        public IEnumerable<Property> Properties { get; set; }
        public string Key { get; set; }
        public string Filter { get; set; }
    }
}
