using System;
using System.Net;

namespace Garvifen.BusinessObjects.Exceptions
{
    /// <summary>
    /// The server answered with a status code outside 2xx; Message carries the answer body.
    /// </summary>
    public class StatusCodeException : Exception
    {
        public StatusCodeException(HttpStatusCode statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}
