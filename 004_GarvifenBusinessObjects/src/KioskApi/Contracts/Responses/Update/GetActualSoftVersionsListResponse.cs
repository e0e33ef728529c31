/*
 * Plain list of software version strings, without a response code.
 */
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update
{
    public class GetActualSoftVersionsListResponse
    {
        public List<string> SoftVersions { get; set; }
    }
}
