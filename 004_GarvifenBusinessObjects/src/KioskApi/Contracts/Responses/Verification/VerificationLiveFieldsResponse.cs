/*
 * Live field response: a list of live values and the owner key string they belong to, plus the
 * response code.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.GenericPageProperties;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification
{
    public class VerificationLiveFieldsResponse : BaseApiResponse
    {
        public string OwnerKey { get; set; }
        public List<LiveValue> Values { get; set; }
    }
}
