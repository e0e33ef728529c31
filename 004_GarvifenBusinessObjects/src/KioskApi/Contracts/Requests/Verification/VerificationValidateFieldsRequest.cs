/*
 * Sends the filled page properties of a verification, with the selected document type, to be
 * validated.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Verification
{
    public class VerificationValidateFieldsRequest
    {
        public long? VerificationId { get; set; }
        public IEnumerable<Property> Properties { get; set; }
        public VerificationFields Fields { get; set; }
    }
}
