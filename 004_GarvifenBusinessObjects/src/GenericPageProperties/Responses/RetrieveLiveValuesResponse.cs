using System.Collections.Generic;

namespace Garvifen.BusinessObjects.GenericPageProperties.Responses
{
    /// <summary>
    /// Values the server found for a live field (variable "generic_live_values" or the kiosk
    /// API); OwnerKey is the key of the field they belong to.
    /// </summary>
    public class RetrieveLiveValuesResponse
    {
        public string OwnerKey { get; set; }
        public List<LiveValue> Values { get; set; }
    }
}
