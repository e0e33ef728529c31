using Garvifen.BusinessObjects.KioskApi.Contracts.Responses;

namespace Network.ServiceClients
{
    /// <summary>
    /// ResponseContainer of a request whose successful answer is a TOut, so the answer's type
    /// travels with it to the result check.
    /// </summary>
    public class ResponseContainer<TOut> : ResponseContainer where TOut : BaseApiResponse
    {
    }
}
