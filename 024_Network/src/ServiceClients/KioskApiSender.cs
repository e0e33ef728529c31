/*
 * Sends HTTP requests to the kiosk API through a RestSharp client, fails over between server
 * addresses from the address manager, and keeps kiosk state in the kiosk data store. For each
 * request, AddHeader sets the short auth token, kiosk id, local time, version, optional body
 * signature, session, shared headers, X-Token and encryption flags. The request then goes through
 * one of the GetResponse overloads. GetResponse treats any status in SuccessStatusCodes as a reply
 * from a live server: it resends once after a token refresh on 401, reports 400 bodies to the
 * error handlers, marks the address reachable, stores a new X-Token and updates LastOnline. Any
 * other status, or an exception, marks the current address unreachable and rotates to the next
 * one; until the first good reply the same request is resent across the list. Per-endpoint
 * encryption comes from a default table overlaid by a stored kiosk property.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using log4net;
using Network.Data;
using Network.Extensions;
using Network.ServiceClients.Base;
using Network.ServiceClients.Model;
using Newtonsoft.Json;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client;
using Garvifen.BusinessObjects.KioskApi.Data;
using Interfaces;
using Interfaces.CashValidator;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.PaymentReceiver;
using RestSharp;
using Utilities;
using Utilities.DataStructures;

namespace Network.ServiceClients
{
    public partial class KioskApiSender
    {
        private static readonly ILog Log = LogManager.GetLogger( typeof ( KioskApiSender ) );
        private const string AuthHeaderName = "City24Auth";
        private const string XTokenName = "X-Token";
        /// <summary>
        /// Holds the short-lived access token built by GetToken; its AccessToken goes into the auth
        /// header, and OnUnauthorizedHandler refreshes it after a 401.
        /// </summary>
        private readonly ConcurrentItem<ShortToken> _shortToken;
        private readonly IRestClient _client;
        private readonly X509Certificate2 _certificate;
        private readonly PersonalAreaSession _personalAreaSession;
        private readonly string _kioskId;
        private readonly string _softwareVersion;
        /// <summary>
        /// Index into Addresses of the server now in use; -1 means the list had no entries and the
        /// constructor's uri is the base URL instead.
        /// </summary>
        private int _currentAddressIdx = -1;
        /// <summary>
        /// Setting the index also moves the client's base URL to that address. Inside the
        /// constructor _client is still null at that point, so the setter only stores the index and
        /// the constructor sets BaseUrl itself afterwards.
        /// </summary>
        private int CurrentAddressIdx
        {
            get => _currentAddressIdx;
            set
            {
                _currentAddressIdx = value;
                if( _client is null ) return;
                _client.BaseUrl = Addresses[value].Uri;
            }
        }
        /// <summary>
        /// Counts failed attempts while _tryAllAddresses is set; failover resending stops once it
        /// reaches the number of addresses.
        /// </summary>
        private int _firstTryCount;
        /// <summary>
        /// True until the first response whose status is in SuccessStatusCodes. After that a
        /// failure still rotates the address, but the failed request is not resent.
        /// </summary>
        private bool _tryAllAddresses = true;
        private readonly ApiErrorsHandler _errorHandlers;
        private readonly IDBServerAddressManager _serverAddressProvider;
        private readonly IDBKioskData _dbKioskData;
        /// <summary>
        /// Cached last-online time; null until the LastOnline getter first reads the stored
        /// property.
        /// </summary>
        private DateTime? _lastOnline = null;

        /// <summary>
        /// Endpoint paths whose request and response are encrypted by default. EncryptionSettings
        /// starts from this table and layers stored settings on top.
        /// </summary>
        private Dictionary<string, EndpointEncryptionSettings> _defaultEncryptionSettings =
            new Dictionary<string, EndpointEncryptionSettings>
            {
                {
                    "/v1.0/Kiosk/Payment/Validate",
                    new EndpointEncryptionSettings {EncryptRequest = true, EncryptResponse = true}
                },
                {
                    "/v1.0/Kiosk/Payment/Validate/Zip",
                    new EndpointEncryptionSettings {EncryptRequest = true, EncryptResponse = true}
                },
                {
                    "/v1.0/Kiosk/Payment/Batch",
                    new EndpointEncryptionSettings {EncryptRequest = true, EncryptResponse = true}
                },
                {
                    "/v1.0/Kiosk/Payment/Batch/Zip",
                    new EndpointEncryptionSettings {EncryptRequest = true, EncryptResponse = true}
                },
                {
                    "/v1.0/Kiosk/Payment/Info",
                    new EndpointEncryptionSettings {EncryptRequest = true, EncryptResponse = true}
                },
                {
                    "/v2.0/Kiosk/Payment/Info/GetAllZip",
                    new EndpointEncryptionSettings {EncryptRequest = true, EncryptResponse = true}
                },
                {
                    "/v1.0/Kiosk/Payment/Info/GetPaymentsByNcpId",
                    new EndpointEncryptionSettings {EncryptRequest = true, EncryptResponse = true}
                },
                {
                    "/v1.0/Kiosk/Payment/Ncp/StartNcp",
                    new EndpointEncryptionSettings {EncryptRequest = true, EncryptResponse = true}
                },
                {
                    "/v1.0/Kiosk/Payment/Ncp/StartNcp/Zip",
                    new EndpointEncryptionSettings {EncryptRequest = true, EncryptResponse = true}
                },
                {
                    "/v1.0/Kiosk/Payment/Ncp/ConfirmNcp",
                    new EndpointEncryptionSettings {EncryptRequest = true, EncryptResponse = true}
                },
                {
                    "/v1.0/Kiosk/Payment/Ncp/ConfirmNcp/Zip",
                    new EndpointEncryptionSettings {EncryptRequest = true, EncryptResponse = true}
                },
                {
                    "/v1.0/Kiosk/Payment/Delivery",
                    new EndpointEncryptionSettings {EncryptRequest = true, EncryptResponse = true}
                },
                {
                    "/v1.0/Kiosk/Payment/Delivery/Zip",
                    new EndpointEncryptionSettings {EncryptRequest = true, EncryptResponse = true}
                },
                {
                    "/v1.0/Kiosk/Payment/Verification/Services",
                    new EndpointEncryptionSettings {EncryptRequest = true, EncryptResponse = true}
                },
                {
                    "/v1.0/Kiosk/Payment/Verification/FieldsToFill",
                    new EndpointEncryptionSettings {EncryptRequest = true, EncryptResponse = true}
                },
                {
                    "/v1.0/Kiosk/Payment/Verification/LiveFields",
                    new EndpointEncryptionSettings {EncryptRequest = true, EncryptResponse = true}
                },
                {
                    "/v1.0/Kiosk/Payment/Verification/ValidateFields",
                    new EndpointEncryptionSettings {EncryptRequest = true, EncryptResponse = true}
                },
                {
                    "/v1.0/Kiosk/Payment/Bank/GetCardNumberFromToken",
                    new EndpointEncryptionSettings {EncryptRequest = true, EncryptResponse = true}
                },
            };

        // Это кошмар, но так уж тут сложилось
        private ICashValidator Validator =>
            DependencyManager.Resolve<IPaymentsReceiver>()?.Validator;

        /// <summary>
        /// True only when a cash validator, resolved through the payments receiver, reports payout;
        /// it controls the IsPayout header.
        /// </summary>
        private bool IsPayout =>
            Validator?.IsPayout ?? false;
        /// <summary>
        /// Server addresses for the main kiosk API service, loaded once in the constructor;
        /// failover cycles through them in array order.
        /// </summary>
        private Address[] Addresses {get;}

        public int AddressCount => Addresses?.Length ?? 0;

        /// <summary>
        /// Time of the last successful reply, loaded lazily from the kiosk property in MM.dd.yyyy
        /// HH:mm:ss form with the invariant culture. With no stored value it falls back to the
        /// current time without storing it.
        /// </summary>
        public DateTime LastOnline
        {
            get
            {
                if (!_lastOnline.HasValue)
                {
                    string lastOnlineValue = _dbKioskData.GetKioskProperty(KioskPropertyKeys.LastOnline);
                    if (!string.IsNullOrEmpty(lastOnlineValue))
                        _lastOnline = DateTime.ParseExact(lastOnlineValue, "MM.dd.yyyy HH:mm:ss",
                            CultureInfo.InvariantCulture);
                    else
                        _lastOnline = DateTime.Now;
                }

                return _lastOnline.Value;
            }
            set
            {
                // Persists only when the new time is more than one minute after the cached one, so
                // a busy kiosk does not write on every call. With 10:00:00 cached, setting
                // 10:00:50 is ignored and 10:01:30 is written and cached; an earlier time is never
                // stored.
                if ((value - LastOnline).TotalMinutes > 1)
                {
                    _dbKioskData.UpdateKioskProperty(KioskPropertyKeys.LastOnline.ToString(),
                        value.ToString("MM.dd.yyyy HH:mm:ss"));
                    _lastOnline = value;
                }
            }
        }

        /// <summary>
        /// Server-issued token kept in the kiosk data store. It is sent as X-Token on every request
        /// and replaced when a reply carries a different non-empty value.
        /// </summary>
        protected string XToken
        {
            get
            {
                return _dbKioskData.GetKioskProperty(KioskPropertyKeys.XTokenValue);
            }
            set
            {
                _dbKioskData.UpdateKioskProperty(KioskPropertyKeys.XTokenValue.ToString(), value);
            }
        }

        protected int KioskId { get; set; }

        public bool IsHttps { get; private set; }

        /// <summary>
        /// Only checks for a positive kiosk id; the certificate field itself is not looked at.
        /// </summary>
        public bool HasCert => KioskId > 0;

        /// <summary>
        /// Built on first access and then cached in _encryptionSettings. It starts from the default
        /// table and overlays entries from the stored property, written as path=request,response
        /// pairs separated by semicolons.
        /// </summary>
        protected Dictionary<string, EndpointEncryptionSettings> EncryptionSettings
        {
            get
            {
                if( _encryptionSettings != null )
                    return _encryptionSettings;
                _encryptionSettings = _defaultEncryptionSettings;
                string[] endpointEncryptionString =
                    _dbKioskData.GetKioskProperty(KioskPropertyKeys.EndpointEncryptionSettings)
                        ?.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);
                if ( endpointEncryptionString is null
                     || !endpointEncryptionString.Any())
                    return _encryptionSettings;
                // Example: "/v1.0/A=true,false" gives EncryptRequest true and EncryptResponse
                // false for /v1.0/A. "/v1.0/B=TRUE" encrypts the request only, because a missing
                // flag stays false and the comparison with "True" ignores case.
                foreach (var endpoint in endpointEncryptionString)
                {
                    var endpointSettings = endpoint.Split(new[] {'='}, StringSplitOptions.RemoveEmptyEntries);
                    // Entries that do not split into exactly one path and one value part are
                    // skipped, such as a bare path or a=b=c.
                    if (endpointSettings.Length != 2)
                        continue;

                    var encryptionSettings = endpointSettings[1].Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
                    if (encryptionSettings.Length == 0)
                        continue;

                    var endpointEncryptionSettings = new EndpointEncryptionSettings();
                    if (encryptionSettings.Length > 0)
                        endpointEncryptionSettings.EncryptRequest =
                            encryptionSettings[0].Equals(true.ToString(), StringComparison.InvariantCultureIgnoreCase);
                    if (encryptionSettings.Length > 1)
                        endpointEncryptionSettings.EncryptResponse =
                            encryptionSettings[1].Equals(true.ToString(), StringComparison.InvariantCultureIgnoreCase);
                        
                    // Added through AddWithReplace under the path as key.
                    _encryptionSettings.AddWithReplace(endpointSettings[0], endpointEncryptionSettings);
                }

                return _encryptionSettings;
            }
        }

        private Dictionary<string, EndpointEncryptionSettings> _encryptionSettings = null;

        /// <summary>
        /// Statuses that show the server answered. 401 and 400 are listed so they count as
        /// reachable and get their own handling in GetResponse instead of causing failover; any
        /// other status, such as 500 or 404, is a failure.
        /// </summary>
        private static readonly List<HttpStatusCode> SuccessStatusCodes = new List<HttpStatusCode>
        {
            HttpStatusCode.OK, HttpStatusCode.Created, HttpStatusCode.Accepted, HttpStatusCode.NoContent,
            HttpStatusCode.PartialContent, HttpStatusCode.MultipleChoices, HttpStatusCode.MovedPermanently,
            HttpStatusCode.Found, HttpStatusCode.NotModified, HttpStatusCode.Unauthorized, HttpStatusCode.BadRequest
        };

        /// <summary>
        /// Extra headers shared by all instances because the list is static; each entry GetValues
        /// returns is added to every request.
        /// </summary>
        private static readonly ExpirationList<KeyValuePair<string, string>> Headers =
            new ExpirationList<KeyValuePair<string, string>>();

        /// <summary>
        /// _dbKioskData is assigned last, so nothing earlier in the constructor may read XToken,
        /// LastOnline or EncryptionSettings. IsHttps is computed once, from the starting base URL
        /// only.
        /// </summary>
        public KioskApiSender(IRestClient client, string uri, int kioskId, X509Certificate2 certificate,
            PersonalAreaSession personalAreaSession, IRemoteController remoteController, IDBServerAddressManager serverAddressProvider,
            IDBKioskData dbKioskData)
        {
            _serverAddressProvider = serverAddressProvider;
            Addresses = _serverAddressProvider.GetAddressesList(ServiceTypes.MainKioskApi);

            // Takes the first address whose Reachable is true or unknown. For example, the values
            // false, null, true give index 1; if all are false, the first address is used.
            CurrentAddressIdx =
                Array.FindIndex( Addresses, a => a.Reachable ?? true );
            if(CurrentAddressIdx == -1 &&
               Addresses.Any())
                CurrentAddressIdx = 0;
            KioskId = kioskId;
            _kioskId = kioskId.ToString();

            _softwareVersion = SoftwareVersionHelper.GetCurrentSoftwareVersion();
            _certificate = certificate;
            _personalAreaSession = personalAreaSession;
            _client = client;
            _client.BaseUrl = new Uri(CurrentAddressIdx == -1 ? uri : Addresses[CurrentAddressIdx].Uri.AbsoluteUri);
            Log.Info( $"Current Kiosk.Api URL: {_client.BaseUrl}" );
            IsHttps = GetIsHttps(_client);
            _errorHandlers = new ApiErrorsHandler(remoteController);
            _shortToken = new ConcurrentItem<ShortToken>(GetToken);
            _dbKioskData = dbKioskData;
        }

        /// <summary>
        /// The five overloads below forward to overloads with an extra middle argument, passing
        /// null for it.
        /// </summary>
        public T Get<T>(string url, params Parameter[] data) where T : class, new()
        {
            return Get<T>(url, null, data);
        }

        public byte[] GetByte(string url, params Parameter[] data)
        {
            return GetByte(url, null, data);
        }

        public int GetInt(string url, params Parameter[] data)
        {
            return GetInt(url, null, data);
        }

        public string GetString(string url, params Parameter[] data)
        {
            return GetString(url, null, data);
        }

        public DateTime GetDateTime(string url, params Parameter[] data)
        {
            return GetDateTime(url, null, data);
        }

        /// <summary>
        /// Builds every header for one request. When isSign is true and a certificate exists, the
        /// body must already be on the request, because the signature is computed over the
        /// RequestBody parameter and First throws if there is none.
        /// </summary>
        private void AddHeader(IRestRequest request, Dictionary<string, string> additionalHeaders = null,
            bool isSign = true, bool isAnonymous = false, bool encryptRequest = false, bool encryptResponse = false)
        {
            if ( !isAnonymous )
            {
                request.AddHeader( AuthHeaderName, _shortToken.Get( )?.AccessToken.ToString( ) );
            }
            request.AddHeader("KioskId", _kioskId);
            // Local kiosk time, not UTC, in yyyyMMddHHmmss form.
            request.AddHeader("KioskLocalDate", DateTime.Now.ToString("yyyyMMddHHmmss"));
            request.AddHeader("SoftwareVersion", _softwareVersion);
            if( IsPayout )
                request.AddHeader("IsPayout", "true" );
            if (isSign && _certificate != null)
            {
                request.AddHeader("Sign",
                    Sign(request.Parameters.First(x => x.Type == ParameterType.RequestBody).Value.ToString(),
                        _certificate));
            }

            // KioskSession is sent only while a session token is set.
            string session = _personalAreaSession.Token;

            if (!string.IsNullOrEmpty(session))
            {
                request.AddHeader("KioskSession", session);
            }

            // New headers
            if (Headers.Any())
                foreach (var header in Headers.GetValues())
                    request.AddHeader(header.Key, header.Value);

            // The stored X-Token goes out on each call; GetResponse replaces it when a reply
            // carries a new one.
            request.AddHeader(XTokenName, XToken);

            // Each flag header is added, with the value True, only when its flag is requested.
            if( encryptRequest )
                request.AddHeader( "IsEncryptedRequest", "True" );

            if( encryptResponse )
                request.AddHeader( "EncryptResponse", "True" );

            // Caller-supplied headers are added last, after all the standard ones.
            if (additionalHeaders != null)
            {
                foreach (var header in additionalHeaders)
                {
                    request.AddHeader(header.Key, header.Value);
                }
            }
        }

        /// <summary>
        /// Signs the UTF-8 bytes of the body with the certificate's RSA private key using SHA-1 and
        /// returns Base64. The cast requires the private key to be an RSACryptoServiceProvider.
        /// </summary>
        private string Sign(string request, X509Certificate2 certificate)
        {
            var cypherText = Encoding.UTF8.GetBytes(request);
            var rsa = ((RSACryptoServiceProvider)certificate.PrivateKey);
            var signedData = rsa.SignData(cypherText, new SHA1CryptoServiceProvider());

            return Convert.ToBase64String(signedData);
        }

        /// <summary>
        /// Decides between success, token refresh and failover, and passes the result through
        /// DecryptResponse on every return path. With three addresses and no success yet: attempt 1
        /// fails, the count becomes 1 and the request is resent to the next address; attempt 2
        /// makes it 2 and resends again; attempt 3 makes it 3, which is not below 3, so that third
        /// failed response is returned.
        /// </summary>
        private IRestResponse<T> GetResponse<T>(Func<IRestRequest, IRestResponse<T>> action, IRestRequest request,
            bool repeated = false)
        {
            IRestResponse<T> response;
            try
            {
                response = action.Invoke(request);
                if (SuccessStatusCodes.Contains(response.StatusCode))
                {
                    // On the first 401 the token is refreshed and the request resent with repeated
                    // set. A second 401 then falls through and is returned like a success instead
                    // of looping.
                    if (response.StatusCode == HttpStatusCode.Unauthorized && !repeated)
                    {
                        OnUnauthorizedHandler(request);
                        return GetResponse(action, request, true);
                    }
                    else if (response.StatusCode == HttpStatusCode.BadRequest) 
                        OnBadRequestHandler(response);
                    // Any listed status, including 400 and a repeated 401, marks the address
                    // reachable and switches off failover resending for the rest of this sender's
                    // life.
                    ChangeCurrentAddressStatus();
                    // A new non-empty X-Token is written to the store only when it differs from
                    // the stored one.
                    string newToken =
                        response?.Headers?.SingleOrDefault( x => x.Name == XTokenName )?.Value?.ToString( );
                    if( !string.IsNullOrEmpty( newToken ) &&
                        newToken != XToken )
                       this.XToken = newToken;
                    // Goes through the LastOnline setter, which writes at most about once a
                    // minute.
                    LastOnline = DateTime.Now;
                    return response.DecryptResponse();
                }

                // Marks this address unreachable and moves to the next one before deciding whether
                // to resend.
                OnErrorHandler();

                // Если сервер недоступен, используем другие адреса из Kiosk.Api
                if (_tryAllAddresses && ++_firstTryCount < Addresses.Length)
                {
                    // The resend goes to the now-current address with repeated back at false, so a
                    // 401 there can still trigger one token refresh.
                    return GetResponse(action, request);
                }
            }
            catch (Exception)
            {
                // Exceptions also mark the address down and rotate it, but they are rethrown
                // without a resend.
                OnErrorHandler();
                throw;
            }

            return response.DecryptResponse();
        }

        /// <summary>
        /// Same flow as the generic overload, for untyped responses; a change to one belongs in
        /// both.
        /// </summary>
        private IRestResponse GetResponse(Func<IRestRequest, IRestResponse> action, IRestRequest request,
            bool repeated=false)
        {
            IRestResponse response;
            try
            {
                response = action.Invoke(request);
                if (SuccessStatusCodes.Contains(response.StatusCode))
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized && !repeated)
                    {
                        OnUnauthorizedHandler(request);
                        return GetResponse(action, request, true);
                    }
                    else if (response.StatusCode == HttpStatusCode.BadRequest) 
                        OnBadRequestHandler(response);
                    ChangeCurrentAddressStatus();
                    string newToken =
                        response?.Headers?.SingleOrDefault(x => x.Name == XTokenName)?.Value?.ToString();
                    if (!string.IsNullOrEmpty(newToken) &&
                        newToken != XToken)
                        this.XToken = newToken;
                    LastOnline = DateTime.Now;
                    return response.DecryptResponse();
                }

                OnErrorHandler();

                if (_tryAllAddresses && ++_firstTryCount < Addresses.Length)
                {
                    return GetResponse(action, request);
                }
            }
            catch (Exception)
            {
                OnErrorHandler();
                throw;
            }

            return response.DecryptResponse();
        }

        /// <summary>
        /// Steps round-robin to the next address, skipping any whose ConnectAfter minutes have not
        /// passed since LastOnline. Example: with three addresses, current index 2, and address 0
        /// having ConnectAfter 5 with LastOnline two minutes ago, the index goes to 0, which is
        /// skipped, and lands on 1. After one step per address the loop stops on whatever address
        /// it reached. With one address or none, nothing changes.
        /// </summary>
        private void ChangeActiveAddress()
        {
            if (CurrentAddressIdx != -1 &&
                Addresses.Length > 1)
            {
                Address newAddress;
                var attempts = 0;
                do
                {
                    if (CurrentAddressIdx < Addresses.Length - 1)
                        CurrentAddressIdx++;
                    else
                        CurrentAddressIdx = 0;
                    newAddress = Addresses[CurrentAddressIdx];
                } while (++attempts < Addresses.Length &&
                         newAddress.ConnectAfter != null &&
                         newAddress.ConnectAfter > 0 &&
                         DateTime.Now <= LastOnline.AddMinutes(newAddress.ConnectAfter.Value));
                if(_client != null)
                    _client.BaseUrl = newAddress.Uri;
            }
            Log.Info($"Kiosk.Api url was changed. Current Kiosk.Api URL: {_client?.BaseUrl}");
        }

        /// <summary>
        /// Records reachability of the current address; a true call also ends the try-all-addresses
        /// phase. The store is written only on a change: a known state flipping, or an unknown
        /// state becoming unreachable. Unknown plus reachable stays unknown and writes nothing.
        /// </summary>
        private void ChangeCurrentAddressStatus(bool isReachable = true)
        {
            if (isReachable) _tryAllAddresses = false;
            if (CurrentAddressIdx != -1)
            {
                var currentAddress = Addresses[CurrentAddressIdx];
                // ReSharper disable once PossibleInvalidOperationException
                if (currentAddress.Reachable.HasValue &&
                    currentAddress.Reachable.Value != isReachable ||
                    !isReachable && !currentAddress.Reachable.HasValue)
                {
                    currentAddress.Reachable = isReachable;
                    _serverAddressProvider.UpdateServerAddressState(currentAddress);
                }
            }
        }

        private void OnErrorHandler()
        {
            // The failing address is marked before the index moves away from it; reversing the
            // calls would mark the wrong address.
            ChangeCurrentAddressStatus(false);
            ChangeActiveAddress();
        }

        /// <summary>
        /// Maps ResponseCode in the 400 body to ApiStatusCode for the error handlers. Any failure,
        /// such as an empty or non-JSON body, is logged and swallowed, so the response still
        /// returns to the caller.
        /// </summary>
        private void OnBadRequestHandler(IRestResponse response)
        {
            try
            {
                ErrorResponse contract =
                    JsonConvert.DeserializeObject<ErrorResponse>(response?.Content);
                _errorHandlers.HandleError( ( (ApiStatusCode)contract.ResponseCode ) );
            }
            catch (Exception ex)
            { Log.Error(ex); }
        }

        /// <summary>
        /// Forces a new short token, passing the stale one read just before, then swaps the auth
        /// header on the same request so the resend carries the new token.
        /// </summary>
        private void OnUnauthorizedHandler(IRestRequest request)
        {
            Log.Info("Имеющейся токен невалидный. Получение нового токена для терминала..");
            var oldShortToken = _shortToken.Get();
            _shortToken.RefreshThisValue(oldShortToken);
            // The old auth parameter is removed first so only the new token is sent.
            request.Parameters.RemoveAll(x => x.Name == AuthHeaderName);
            request.AddHeader( AuthHeaderName, _shortToken.Get( )?.AccessToken.ToString( ) );
        }

        /// <summary>
        /// Only the scheme of the client's current base URL counts; a null base URL counts as not
        /// HTTPS.
        /// </summary>
        private bool GetIsHttps(IRestClient client)
        {
            return client.BaseUrl != null &&
                   client.BaseUrl.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase);
        }
        
        /// <summary>
        /// Flags from the table are kept as they are; a caller's request for encryption is added
        /// only over plain HTTP. Example: an unlisted path with encryptRequest true gives
        /// EncryptRequest true over http and false over https.
        /// </summary>
        private EndpointEncryptionSettings GetEndpointEncryptionSettings(string url, bool encryptRequest = false, bool encryptResponse = false)
        {
            var endpointEncryptionSettings = EncryptionSettings.TryGetValue(url, out var endpointSettings)
                ? endpointSettings
                : new EndpointEncryptionSettings();

            // Шифровать responce/request только в случае если соединение небезопасное
            endpointEncryptionSettings.EncryptRequest =
                endpointEncryptionSettings.EncryptRequest || encryptRequest && !IsHttps;
            endpointEncryptionSettings.EncryptResponse =
                endpointEncryptionSettings.EncryptResponse || encryptResponse && !IsHttps;
            return endpointEncryptionSettings;
        }

        /// <summary>
        /// post запрос к Kiosk.Api
        /// </summary>
        /// <typeparam name="TOut">модель, которая десериализуется из классических ответов от терминала</typeparam>
        /// <typeparam name="TIn">модель, которая сериализуется в запросе к терминалу</typeparam>
        /// <param name="url">URL</param>
        /// <param name="data">объект, который будет сериализован и передан в теле запроса</param>
        /// <returns>container.BaseResponse - объект десериализованный для TOut или TIn  из тела ответа
        /// container.RawResponse - тело ответа. Не null только в случае неудачной десериализации в TOut или TIn
        /// container.HttpStatusCode - статус код ответа</returns>
        public ResponseContainer<TOut> PostSafe<TOut, TIn>(string url, TIn data)
            where TOut : BaseApiResponse, new()
            where TIn : class
        {
            // Post, Put and Delete all go through SendRequest and differ only in the HTTP method.
            return SendRequest<TOut, TIn>(url, data, Method.POST);
        }

        public ResponseContainer<TOut> PutSafe<TOut, TIn>(string url, TIn data)
            where TOut : BaseApiResponse, new()
            where TIn : class
        {
            return SendRequest<TOut, TIn>(url, data, Method.PUT);
        }

        public ResponseContainer<TOut> DeleteSafe<TOut, TIn>(string url, TIn data)
            where TOut : BaseApiResponse, new()
            where TIn : class
        {
            return SendRequest<TOut, TIn>(url, data, Method.DELETE);
        }

        /// <summary>
        /// Every parameter is turned into a query-string parameter, and signing is off because a
        /// GET has no body for Sign to read.
        /// </summary>
        public ResponseContainer<TOut> GetSafe<TOut>(string url, params Parameter[] data)
            where TOut : BaseApiResponse, new()
        {
            var request = new RestRequest(url, Method.GET);
            AddHeader(request, isSign: false);
            foreach (var parameter in data)
            {
                parameter.Type = ParameterType.QueryString;
                request.AddParameter(parameter);
            }

            return HandleResponse<TOut>(request);
        }

        /// <summary>
        /// The JSON body is added before AddHeader because the signature is computed from the body
        /// parameter; in the reverse order First finds no body.
        /// </summary>
        private ResponseContainer<TOut> SendRequest<TOut, TIn>(string url, TIn data, Method method)
            where TOut : BaseApiResponse, new()
            where TIn : class
        {
            var request = new RestRequest(url, method)
            {
                RequestFormat = DataFormat.Json,
                JsonSerializer = NewtonsoftJsonSerializer.Default
            };
            request.AddJsonBody(data);
            AddHeader(request);
            return HandleResponse<TOut>(request);
        }
    }
}
