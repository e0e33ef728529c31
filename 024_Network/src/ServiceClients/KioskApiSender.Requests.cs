using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using Garvifen.BusinessObjects.Exceptions;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client;
using Network.ServiceClients.Base;
using Network.ServiceClients.Model;
using Newtonsoft.Json;
using RestSharp;

namespace Network.ServiceClients
{
    /// <summary>
    /// The request methods: each builds a RestRequest with the kiosk headers, sends it through
    /// GetResponse (address failover, token refresh) and reads the answer. A transport failure
    /// throws CommunicationException, an answer outside 2xx throws StatusCodeException.
    /// </summary>
    public partial class KioskApiSender
    {
        private const string TokenUrl = "/v1.0/Kiosk/Auth/Token";

        public T Get<T>(string url, int? timeout, params Parameter[] data) where T : class, new()
        {
            return Deserialize<T>(ExecuteGet(url, timeout, data));
        }

        public byte[] GetByte(string url, int? timeout, params Parameter[] data)
        {
            return ExecuteGet(url, timeout, data).RawBytes;
        }

        public int GetInt(string url, int? timeout, params Parameter[] data)
        {
            return JsonConvert.DeserializeObject<int>(ExecuteGet(url, timeout, data).Content);
        }

        public string GetString(string url, int? timeout, params Parameter[] data)
        {
            // The body must be a quoted JSON string; bare text fails to parse and throws.
            return JsonConvert.DeserializeObject<string>(ExecuteGet(url, timeout, data).Content);
        }

        public DateTime GetDateTime(string url, int? timeout, params Parameter[] data)
        {
            return JsonConvert.DeserializeObject<DateTime>(ExecuteGet(url, timeout, data).Content);
        }

        /// <summary>
        /// Returns the raw answer body. With isAdditionalAuthRequired the caller's headers carry the
        /// credentials, so no kiosk token is requested.
        /// </summary>
        public string Post<TIn>(string url, TIn data, Dictionary<string, string> additionalHeaders = null,
            bool isAdditionalAuthRequired = false)
        {
            var request = CreateJsonRequest(url, data, Method.POST);
            AddHeader(request, additionalHeaders, isAnonymous: isAdditionalAuthRequired);
            return Execute(request).Content;
        }

        /// <summary>
        /// A timeout of 0 keeps the client's timeout; otherwise it is in milliseconds.
        /// </summary>
        public TOut Post<TOut, TIn>(string url, TIn data, int timeout = 0, bool encryptRequest = false,
            bool encryptResponse = false, Dictionary<string, string> additionalHeaders = null)
        {
            var request = CreateJsonRequest(url, data, Method.POST);
            // Negative values are ignored too, like 0.
            if (timeout > 0)
                request.Timeout = timeout;
            AddHeader(request, additionalHeaders, encryptRequest: encryptRequest, encryptResponse: encryptResponse);
            return Deserialize<TOut>(Execute(request));
        }

        public void PostFile(string url, string fileName, byte[] data, params Parameter[] parameters)
        {
            var request = new RestRequest(url, Method.POST);
            AddHeader(request, isSign: false);
            foreach (var parameter in parameters)
            {
                parameter.Type = ParameterType.QueryString;
                request.AddParameter(parameter);
            }
            request.AddFile("file", data, fileName);
            Execute(request);
        }

        /// <summary>
        /// The answer body is read as TOut whatever the status code; a body that is not a TOut
        /// gives default.
        /// </summary>
        public TOut PostWithTryDeserialize<TOut, TIn>(string url, TIn data) where TOut : class
        {
            var request = CreateJsonRequest(url, data, Method.POST);
            AddHeader(request);
            // GetResponse is called directly rather than Execute, so an answer outside 2xx is
            // still read instead of thrown; transport failures still throw.
            var response = GetResponse(r => _client.Execute(r), request);
            EnsureTransport(response);
            try
            {
                return Deserialize<TOut>(response);
            }
            catch (JsonException exception)
            {
                // Returns null for an unreadable body, whatever the status code was.
                Log.Warn($"Kiosk.Api {url}: answer {(int)response.StatusCode} is not readable", exception);
                return null;
            }
        }

        /// <summary>
        /// Code 100 is read as TOut, any other code as ErrorResponse. A body that is neither is left
        /// in RawResponse.
        /// </summary>
        private ResponseContainer<TOut> HandleResponse<TOut>(IRestRequest request) where TOut : BaseApiResponse, new()
        {
            // As in PostWithTryDeserialize, the status code is not checked here; it is handed back
            // in HttpStatusCode instead.
            var response = GetResponse(r => _client.Execute(r), request);
            EnsureTransport(response);
            var container = new ResponseContainer<TOut> { HttpStatusCode = response.StatusCode };
            try
            {
                // The first pass reads only ResponseCode; a body without it leaves code null, so
                // neither TOut nor ErrorResponse is built.
                var code = JsonConvert.DeserializeObject<BaseApiResponse>(response.Content)?.ResponseCode;
                container.BaseResponse = code == 100
                    ? (BaseApiResponse)Deserialize<TOut>(response)
                    : code.HasValue ? Deserialize<ErrorResponse>(response) : null;
            }
            catch (JsonException exception)
            {
                Log.Warn($"Kiosk.Api {request.Resource}: answer {(int)response.StatusCode} is not readable", exception);
            }
            // RawResponse is filled only when no object was read, so the caller still gets the
            // text.
            if (container.BaseResponse == null)
                container.RawResponse = response.Content;
            return container;
        }

        private ShortToken GetToken()
        {
            var request = new RestRequest(TokenUrl, Method.GET);
            // Sent unsigned and anonymous because this request is the one that obtains the token.
            AddHeader(request, isSign: false, isAnonymous: true);
            return Deserialize<ShortToken>(Execute(request));
        }

        private static RestRequest CreateJsonRequest<TIn>(string url, TIn data, Method method)
        {
            // JsonSerializer is set in the initializer, before AddJsonBody, so the body is written
            // with the Newtonsoft serializer.
            var request = new RestRequest(url, method)
            {
                RequestFormat = DataFormat.Json,
                JsonSerializer = NewtonsoftJsonSerializer.Default
            };
            request.AddJsonBody(data);
            return request;
        }

        private IRestResponse ExecuteGet(string url, int? timeout, Parameter[] data)
        {
            var request = new RestRequest(url, Method.GET);
            // A lifted comparison with null is false, so null, 0 and negative timeouts all keep
            // the client's timeout.
            if (timeout > 0)
                request.Timeout = timeout.Value;
            AddHeader(request, isSign: false);
            foreach (var parameter in data)
            {
                // The caller's Parameter objects are changed in place to QueryString, whatever
                // type they had.
                parameter.Type = ParameterType.QueryString;
                request.AddParameter(parameter);
            }
            return Execute(request);
        }

        private IRestResponse Execute(IRestRequest request)
        {
            var response = GetResponse(r => _client.Execute(r), request);
            EnsureTransport(response);
            var code = (int)response.StatusCode;
            // Only 200 to 299 pass: 204 returns with empty content, while 404 throws
            // StatusCodeException carrying the body.
            if (code < 200 || code > 299)
                throw new StatusCodeException(response.StatusCode, response.Content);
            return response;
        }

        private static void EnsureTransport(IRestResponse response)
        {
            if (response.ResponseStatus != ResponseStatus.Completed)
            {
                // A timeout is thrown as TimeoutException and every other incomplete transfer as
                // CommunicationException, so the two stay distinguishable.
                if (response.ResponseStatus == ResponseStatus.TimedOut)
                    throw new TimeoutException(response.ErrorMessage, response.ErrorException);
                throw new CommunicationException(response.ErrorMessage, response.ErrorException);
            }
        }

        private static T Deserialize<T>(IRestResponse response)
        {
            return NewtonsoftJsonSerializer.Default.Deserialize<T>(response);
        }
    }
}
