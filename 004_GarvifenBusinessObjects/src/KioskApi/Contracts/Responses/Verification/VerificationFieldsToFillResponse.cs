/*
 * Returns the page properties to fill, whether to hide the header, the next verification page to
 * load, and an optional new verification id.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification
{
    public class VerificationFieldsToFillResponse : BaseApiResponse
    {
        public IEnumerable<Property> Properties { get; set; }
        public bool HideHeader { get; set; }
        public string LoadNextVerificationPage { get; set; }
        public long? NewVerificationId { get; set; }
    }
}
