using System;
using System.Linq;
using RestSharp;

namespace Network.Extensions
{
    public static class RestResponseExtensions
    {
        public const string EncryptedResponseHeader = "IsEncryptedResponse";

        /// <summary>
        /// Plain answers are handed on as they are. Answers the server marks as encrypted cannot be
        /// read by this client.
        /// </summary>
        public static T DecryptResponse<T>(this T response) where T : IRestResponse
        {
            if (response?.Headers != null && response.Headers.Any(h =>
                    string.Equals(h.Name, EncryptedResponseHeader, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(h.Value?.ToString(), "True", StringComparison.OrdinalIgnoreCase)))
            {
                throw new NotSupportedException("Encrypted Kiosk.Api responses are not supported");
            }
            return response;
        }
    }
}
