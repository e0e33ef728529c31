/*
 * API response returning a list of multimedia items with the response code.
 */
using Garvifen.BusinessObjects.Media;
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update
{
    public class GetMultimediaResponse: BaseApiResponse
    {
        public IList<Multimedia> Multimedia { get; set; }
    }
}
