/*
 * Exception for a server reply that could not be handled, keeping the raw response text and an
 * optional HTTP status.
 */
using System;
using System.Net;

namespace Garvifen.BusinessObjects.KioskApi
{
    public class ServerCommunicationException : Exception
    {
        private readonly HttpStatusCode? _statusCode;

        public ServerCommunicationException(String response, HttpStatusCode? statusCode)
        {
            _statusCode = statusCode;

            Response = response;
        }

        public String Description
        {
            // Built on each read; for HttpStatusCode.NotFound the text ends with NotFound, and a
            // null status gives Unknown.
            get { return "Unsupported server response received. HttpStatusCode is " + (_statusCode?.ToString() ?? "Unknown"); }
        }

        public String Response { get; set; }
    }
}
