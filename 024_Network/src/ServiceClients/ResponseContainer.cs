/*
 * Holds one API call's parsed response, its raw response text and its HTTP status code.
 */
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses;
using System.Net;

namespace Network.ServiceClients
{
    public class ResponseContainer
    {
        public BaseApiResponse BaseResponse { get; set; }
        public string RawResponse { get; set; }
        public HttpStatusCode HttpStatusCode { get; set; }
    }
}
