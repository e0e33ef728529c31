/*
 * Validation result for verification fields: the properties sent back, whether to refresh the page
 * or hide the header, the client's full name, the next verification page and an optional new
 * verification id.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification
{
    public class VerificationValidateFieldsResponse : BaseApiResponse
    {
        public IEnumerable<Property> Properties { get; set; }
        public bool RefreshPage { get; set; }
        public bool HideHeader { get; set; }
        public string ClientFullName { get; set; }
        public string LoadNextVerificationPage { get; set; }
        public long? NewVerificationId { get; set; }
    }
}
