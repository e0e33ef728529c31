/*
 * Implements the kiosk side of the server's HTTP API: each public method maps one operation to a
 * fixed relative path and forwards it to a KioskApiSender that the constructor builds over a
 * RestClient. Most payloads are either sent as objects or first packed with ArchiverSerializer for
 * the "Zip" routes, and packed replies are unpacked with ArchiverSerializer<T>.ExtractObject.
 * Calls made through the sender's Safe variants go through CheckResponse, which turns code 100
 * into success, an ErrorResponse into an error result, and anything else into
 * ServerCommunicationException. Login, registration and password recovery store the returned
 * session token in a PersonalAreaSession that the sender also holds. Calls that need the kiosk
 * certificate check for it first with EnsureCanRequest.
 */
using Interfaces;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Language;
using Interfaces.Network.Clients;
using Newtonsoft.Json;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Ad;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Bigmir;
using Garvifen.BusinessObjects.Bills;
using Garvifen.BusinessObjects.Button;
using Garvifen.BusinessObjects.Certificates;
using Garvifen.BusinessObjects.CellData;
using Garvifen.BusinessObjects.Commands;
using Garvifen.BusinessObjects.CashBalance;
using Garvifen.BusinessObjects.Event;
using Garvifen.BusinessObjects.Files;
using Garvifen.BusinessObjects.Firewall;
using Garvifen.BusinessObjects.СustomerRatings;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ToDo;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Card;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPayment;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPaymentTemplate;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.TelriRen;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Bank;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.MelsaTia;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.PaymentTemplate;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Receipt;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
using Garvifen.BusinessObjects.KioskApi.Data.Receipt;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.KioskToDo;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Payouts;
using Garvifen.BusinessObjects.PlayList;
using Garvifen.BusinessObjects.Zalletia;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.BusinessObjects.Survey;
using Garvifen.BusinessObjects.User;
using Garvifen.TerminalServer.EventsService;
using Garvifen.TerminalServer.PaymentsService;
using Garvifen.TerminalServer.TerminalService;
using Garvifen.TerminalServer.UpdatesService;
using Polly;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using PayerInfo = Garvifen.BusinessObjects.KioskApi.Contracts.Responses.PaymentTemplate.PayerInfo;
using SurveyVoteData = Garvifen.BusinessObjects.Statistic.SurveyVoteData;
using CardData = Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Card.CardData;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientIdentification;
using System.Linq;
using Garvifen.BusinessObjects.RefundPaymentData;
using Utilities;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Verification;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Client;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Mono;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Payout.City24Qr;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.ClientIdentification;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Client;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientPayment;
using System.Security.Cryptography;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;
using Utilities.ExtensionHelpers;
using Newtonsoft.Json.Linq;
using Garvifen.BusinessObjects.Verification;
using Interfaces.Network;
using Network.ServiceClients.Model;

namespace Network.ServiceClients
{
    /// <summary>
    /// Exposes one object under many service interfaces, so payments, events, updates, polling,
    /// to-do, service cards, refunds and the personal area all share a single sender, session and
    /// timeout cache. Any state change, such as a stored session token, is seen by every caller
    /// that holds this instance under any of those interfaces.
    /// </summary>
    internal class KioskApiClient :
        IPaymentsService,
        IDisposable,
        IEventsService,
        IUpdatesService,
        ITerminalService,
        IBNCController,
        IMessagePollerService,
        IPhoneNumberVerificationService,
        IPollerServices,
        IPollerService<Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Mono.MonoPushRequest, Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Mono.MonoPushResponse>,
        IPollerService<Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.TelriRen.TelriRenPushRequest, Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.TelriRen.TelriRenPushResponse>,
        IPollerService<Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.MelsaTia.MelsaTiaPushRequest, Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.MelsaTia.MelsaTiaPushResponse>,
        IPollerService<Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Bank.BankPushRequest, Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Bank.BankPushResponse>,
        IPollerService<Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Payout.City24Qr.QrConfirmCashoutRequest, Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Payout.City24Qr.QrConfirmCashoutResponse>,
        IPollerService<Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.ClientIdentification.TelegramIdentifcationRequest, Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.ClientIdentification.TelegramIdentifcationResponse>,
        IToDoService,
        IServiceCardService,
        IDownloadImageService,
        IRefundPaymentService,
        IClientFullNameService,
        IPosValidateService,
        IPersonalAreaService
    {
        // Caches the timeout property looked up for each key. A null result is stored too, so a
        // key that has no value is not looked up again either. Entries are never evicted or
        // refreshed.
        private Dictionary<KioskPropertyKeys, int?> _timeoutsCache = new Dictionary<KioskPropertyKeys, int?>();
        // Carries out every request. It is created once in the constructor and holds the
        // addresses, certificate and session shared by all calls.
        private readonly KioskApiSender _sender;
        // Used only by GetTimeout to read kiosk properties. The same instance is also passed to
        // the sender.
        private readonly IDBKioskData _dbKioskData;
        // Header name sent with StartNcp and ConfirmNcp so the server can reply in the kiosk's
        // current language.
        public const string AcceptLanguage = "Accept-Language";
        // Static, so all instances share the first context that LanguageContext resolves. After
        // that the context is never resolved again.
        private static ILanguageContext _languageContext;
        // Value 30 000, passed as the timeout argument to every Poll overload. This gives the
        // long-polling message checks a longer wait than the default passed to other posts.
        public const int PollTimeout = 30 * 1000;

        // Reads the culture at call time, so a culture change in the shared context shows up in
        // the next NCP request. For example, a context culture of en-US sends "en-US".
        protected string AcceptLanguageValue => LanguageContext.Culture.Name;

		// Lazily resolves the language context through DependencyManager on first access and
		// stores it in the static field.
		protected ILanguageContext LanguageContext => _languageContext ?? (_languageContext = Utilities.DependencyManager.Resolve<ILanguageContext>());
        // Holds the personal-area token. The constructor passes this same object to the sender, so
        // a token written here by AddPersonalAreaAuthenticationHeader is visible to it.
        private readonly PersonalAreaSession _sessionStorage;


        // The timeout argument is in seconds. It is converted to milliseconds for both RestClient
        // timeouts, so 30 becomes 30 000. The uri, kiosk id, certificate, session and managers are
        // all handed on to the sender.
        public KioskApiClient(
            string uri,
            int kioskId,
            X509Certificate2 certificate,
            int timeout,
            PersonalAreaSession sessionStorage,
            IRemoteController remoteController,
            IDBServerAddressManager serverAddressManager,
            IDBKioskData dbKioskData)
        {
            _sessionStorage = sessionStorage;
            // UTF-8 encoding and the two timeouts apply to every request made through this client,
            // because the sender is built on it.
            var client = new RestClient
            {
                Encoding = Encoding.UTF8,
                Timeout = (int)TimeSpan.FromSeconds(timeout).TotalMilliseconds,
                ReadWriteTimeout = (int)TimeSpan.FromSeconds(timeout).TotalMilliseconds
            };
            _sender = new KioskApiSender(client, uri, kioskId, certificate, _sessionStorage, remoteController, serverAddressManager, dbKioskData);
            _dbKioskData = dbKioskData;
        }

        // Reports how many server addresses the sender knows. It falls back to 0 when no sender
        // exists.
        public int AddressCount => _sender?.AddressCount ?? 0;

        public void DeliveryPayment(Payment payment)
        {
            // Posts the payment object directly. DeliveryPaymentZip takes bytes the caller has
            // already packed.
            _sender.Post("/v1.0/Kiosk/Payment/Delivery", payment);
        }


        public void DeliveryPaymentZip(byte[] payment)
        {
            _sender.Post("/v1.0/Kiosk/Payment/Delivery/Zip", payment);
        }

        public void OpenCassette(Cassette cassette)
        {
            // The cassette is packed before posting because the route expects the archived form.
            // Open and Close use different API versions (v1.0 and v2.0).
            var serializedData = ArchiverSerializer.ArchiveObject(cassette);
            _sender.Post("/v1.0/Kiosk/Payment/Cassette/Open/Zip", serializedData);
        }

        public void CloseCassette(Cassette cassette)
        {
            var serializedData = ArchiverSerializer.ArchiveObject(cassette);
            _sender.Post("/v2.0/Kiosk/Payment/Cassette/Close/Zip", serializedData);
        }

        public void SendCashBalanceSnapshot(CashBalanceSnapshot snapshot)
        {
            var serializedData = ArchiverSerializer.ArchiveObject(snapshot);
            _sender.Post("/v1.0/Kiosk/CassetteSnapshot/Send/Zip", serializedData);
        }

        public void AddClientToPaymentByPhone(ClientByPhoneDto info)
        {
            _sender.Post("/v1.0/Kiosk/Payment/Info/ClientByPhone", info);
        }

        public OutValidateArgs ValidateExZip(byte[] inValidateArgs, int timeout = 0)
        {
            // The timeout defaults to 0 and is passed straight to the sender, which decides what 0
            // means.
            return _sender.Post<OutValidateArgs, byte[]>("/v1.0/Kiosk/Payment/Validate/Zip", inValidateArgs, timeout);
        }


        public Payment GetPaymentZip(long payId)
        {
            // The payment id is sent as query parameter payId.
            return _sender.Get<Payment>("/v1.0/Kiosk/Payment/Info",
                new Parameter { Name = "payId", Value = payId });
        }

        public List<PaymentReceipt> GetPaymentReceipts(long[] payIds)
        {
            // Data is filled only on success, so the ?. returns null for an ErrorResponse instead
            // of throwing. A reply that is neither a success nor an ErrorResponse makes
            // CheckResponse throw ServerCommunicationException before the ?. is reached.
            return CheckResponse(_sender.PostSafe<GetPaymentReceiptsResponse, long[]>("/v2.0/Kiosk/Payment/Receipt", payIds)).Data?.PaymentReceipts;
        }

        public List<PaymentReceipt> GetPaymentReceiptsByNcpId(long[] ncpId)
        {
            // Same handling as GetPaymentReceipts, but the ids are non-cash-payment ids and a
            // different receipt route is used.
            return CheckResponse(_sender.PostSafe<GetPaymentReceiptsResponse, long[]>("/v2.0/Kiosk/Payment/Receipt/ReceiptByNcpId", ncpId)).Data?.PaymentReceipts;
        }

        public List<Payment> GetPaymentsByNcpId(long[] ncpId)
        {
            // Returns null on an API error result, for the same reason as the receipt lookups.
            return CheckResponse(_sender.PostSafe<Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPayment.PaymentsResponse, long[]>("/v1.0/Kiosk/Payment/Info/GetPaymentsByNcpId", ncpId)).Data?.Payments;
        }

        public Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPayment.PaymentsResponse GetPaymentsZip(string transactionId)
        {
            // The transaction id is sent as a query parameter. The reply is raw archived bytes,
            // which ExtractObject unpacks back into a PaymentsResponse.
            var serializedData = _sender.GetByte("/v2.0/Kiosk/Payment/Info/GetAllZip",
                new Parameter { Name = "transactionId", Value = transactionId });
            var archiver = new ArchiverSerializer<Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClientPayment.PaymentsResponse>();
            return archiver.ExtractObject(serializedData);
        }

        public KioskApiResult<VerificationCheckDataResult> StartServiceVerification(ICollection<UserServiceVerification> clientServices)
        {
            // Wraps the collection in a UserVerificationRequest. The caller receives the checked
            // result with its error info rather than an exception for API-level errors.
            return CheckResponse(_sender.PostSafe<VerificationCheckDataResult, UserVerificationRequest>(
                "/v1.0/Kiosk/Payment/Verification/Services",
                new UserVerificationRequest
                {
                    UserServiceVerifications = clientServices
                }));
        }

        public KioskApiResult<VerificationFieldsToFillResponse> GetFieldsToFill(long verificationId, int verificationTypeId, VerificationFields fields)
        {
            // Asks the server which verification fields still need filling, for the given
            // verification id and type.
            return CheckResponse(_sender.PostSafe<VerificationFieldsToFillResponse, VerificationFieldsToFillRequest>(
                "/v1.0/Kiosk/Payment/Verification/FieldsToFill",
                new VerificationFieldsToFillRequest
                {
                    VerificationId = verificationId,
                    VerificationTypeId = verificationTypeId,
                    Fields = fields
                }));
        }

        public KioskApiResult<VerificationValidateFieldsResponse> VerificationValidateFields(long? verificationId, IEnumerable<Property> properties, VerificationFields fields)
        {
            // Rejects a null properties list before any request is sent. verificationId and fields
            // may be null and are posted as they are.
            if (properties == null) throw new ArgumentNullException(nameof(properties));
            return CheckResponse(_sender.PostSafe<VerificationValidateFieldsResponse, VerificationValidateFieldsRequest>(
                "/v1.0/Kiosk/Payment/Verification/ValidateFields",
                new VerificationValidateFieldsRequest
                {
                    VerificationId = verificationId,
                    Properties = properties,
                    Fields = fields
                }));
        }

        public KioskApiResult<VerificationLiveFieldsResponse> VerificationLiveFields(long? verificationId, ICollection<Property> properties, string key, string filter)
        {
            // Same guard as VerificationValidateFields. Key and filter are passed through
            // unchanged for the server's live field lookup.
            if (properties == null) throw new ArgumentNullException(nameof(properties));
            return CheckResponse(_sender.PostSafe<VerificationLiveFieldsResponse, VerificationLiveFieldsRequest>(
                "/v1.0/Kiosk/Payment/Verification/LiveFields",
                new VerificationLiveFieldsRequest
                {
                    VerificationId = verificationId,
                    Properties = properties,
                    Key = key,
                    Filter = filter,
                }));
        }

        public ServiceParameters GetServiceParameters(int serviceId)
        {
            return _sender.Get<ServiceParameters>("/v1.0/Kiosk/Payment/ServiceParameters",
                new Parameter { Name = "serviceId", Value = serviceId });
        }


        public int SavePaymentBatch(PaymentBatch paymentBatch, List<Payment> payments)
        {
            // Attaches the payments to the caller's batch object before packing, so the caller's
            // PaymentBatch.Payments is replaced as a side effect. The server returns an int for
            // the saved batch.
            paymentBatch.Payments = payments;
            var serializedData = ArchiverSerializer.ArchiveObject(paymentBatch);
            return _sender.Post<int, byte[]>("/v1.0/Kiosk/Payment/Batch/Zip", serializedData);
        }

        public PaymentsBatch GetPaymentBatch(int paymentBatchId)
        {
            // Uses the cached DBTimeoutForComission property as the request timeout. When the
            // property is absent, the null from GetTimeout is passed through.
            return _sender.Get<PaymentsBatch>("/v2.0/Kiosk/Payment/Batch", GetTimeout(KioskPropertyKeys.DBTimeoutForComission),
                new Parameter { Name = "paymentBatchId", Value = paymentBatchId });
        }


        public OutValidateNcpArgs ValidateNcp(InValidateNcpArgs inArgs)
        {
            // NCP calls are packed with ArchiverSerializer and sent to the /Zip routes. Only
            // StartNcp and ConfirmNcp add the language header.
            var serializedInArgs = ArchiverSerializer.ArchiveObject(inArgs);
            return _sender.Post<OutValidateNcpArgs, byte[]>("/v1.0/Kiosk/Payment/Ncp/ValidateNcp/Zip", serializedInArgs);
        }


        public OutStartNcpArgs StartNcp(InStartNcpArgs inArgs)
        {
            var serializedInArgs = ArchiverSerializer.ArchiveObject(inArgs);
            // Adds Accept-Language with the current culture name, so server messages for this step
            // come back in the kiosk's language.
            var headers = new Dictionary<string, string> { { AcceptLanguage, AcceptLanguageValue } };
            // Passes 0 in the position where ValidateExZip passes its timeout, then two false
            // flags and the header dictionary.
            return _sender.Post<OutStartNcpArgs, byte[]>("/v1.0/Kiosk/Payment/Ncp/StartNcp/Zip", serializedInArgs, 0, false, false, headers);
        }


        public OutConfirmNcpArgs ConfirmNcp(InConfirmNcpArgs inArgs)
        {
            var serializedInArgs = ArchiverSerializer.ArchiveObject(inArgs);
            // Builds the same language header as StartNcp, using the culture at the moment of
            // confirmation.
            var headers = new Dictionary<string, string> { { AcceptLanguage, AcceptLanguageValue } };
            return _sender.Post<OutConfirmNcpArgs, byte[]>("/v1.0/Kiosk/Payment/Ncp/ConfirmNcp/Zip", serializedInArgs, 0, false, false, headers);
        }


        public OutCheckNcpArgs CheckNcpStatus(InCheckNcpArgs inArgs)
        {
            var serializedInArgs = ArchiverSerializer.ArchiveObject(inArgs);
            return _sender.Post<OutCheckNcpArgs, byte[]>("/v1.0/Kiosk/Payment/Ncp/CheckNcp/Zip", serializedInArgs);
        }


        public void Ping()
        {
            // The returned integer is discarded. Only the success or failure of the request
            // matters.
            _sender.GetInt("/v1.0/Kiosk/Update/Ping");
        }

        public string GetBankNameByMfo(string bankMfo)
        {
            // Looks up a bank name by its MFO code, sent as query parameter bankMfo.
            return _sender.GetString("/v1.0/Kiosk/Payment/Bank",
                new Parameter { Name = "bankMfo", Value = bankMfo });
        }

        public PaymentTemplateInfo GetPaymentTemplate(long payId, string data)
        {
            // Sends both the payment id and the opaque data string as query parameters.
            return _sender.Get<PaymentTemplateInfo>("/v2.0/Kiosk/Payment/Bank/GetPaymentTemplate",
                new Parameter { Name = "payId", Value = payId },
                new Parameter { Name = "data", Value = data });
        }

        public PayerInfo GetPayerInfoByPhoneNumber(long payId, string phoneNumber)
        {
            return _sender.Get<PayerInfo>("/v1.0/Kiosk/Payment/Bank/GetPayerInfoByPhoneNumber",
                new Parameter { Name = "payId", Value = payId },
                new Parameter { Name = "phoneNumber", Value = phoneNumber });
        }

        public List<ServiceForTerminalPayment> GetServicesForTerminalPayment()
        {
            return _sender.Get<List<ServiceForTerminalPayment>>("/v1.0/Kiosk/Payment/ServicesForTerminalPayment");
        }

        public void SendPaymentNotification(PaymentNotification notification)
        {
            // The notification is packed before posting to its /Zip route.
            var serializedInArgs = ArchiverSerializer.ArchiveObject(notification);
            _sender.Post("/v1.0/Kiosk/Payment/SendPaymentNotification/Zip", serializedInArgs);
        }

        #region IECD

        public string GetEncashmentCheck(long cassetteId)
        {
            // Returns the server's encashment check text for the given cassette id.
            return _sender.GetString("/v1.0/Kiosk/Payment/EncashmentCheck",
                new Parameter { Name = "cassetteId", Value = cassetteId });
        }

        #endregion

        #region Token

        public CardData GetCardNumberFromToken(long payId, string token)
        {
            // Passes the payment id and token as query parameters and returns the card data from
            // the server.
            return _sender.Get<CardData>("/v1.0/Kiosk/Payment/Bank/GetCardNumberFromToken",
                new Parameter { Name = "payId", Value = payId },
                new Parameter { Name = "token", Value = token });
        }

        #endregion


        #region Event Service

        public void NewEventLogEntry(EventLog eventLogEntry)
        {
            // Each event method packs its argument and posts it to a /Zip route under Kiosk/Event.
            // NewEventLogsZip is the exception: it expects bytes the caller has already packed.
            var serializedData = ArchiverSerializer.ArchiveObject(eventLogEntry);
            _sender.Post("/v1.0/Kiosk/Event/NewEventLogEntry/Zip", serializedData);
        }

        public void NewEventLogsZip(byte[] eventLogsZip)
        {
            _sender.Post("/v1.0/Kiosk/Event/NewEventLog/Zip", eventLogsZip);
        }

        public void KioskDevicesChanged(KioskDevices kioskDevices)
        {
            var serializedData = ArchiverSerializer.ArchiveObject(kioskDevices);
            _sender.Post("/v1.0/Kiosk/Event/KioskDevicesChanged/Zip", serializedData);
        }

        public void NewKioskTraffic(KioskTraffic kioskTraffic)
        {
            var serializedData = ArchiverSerializer.ArchiveObject(kioskTraffic);
            _sender.Post("/v1.0/Kiosk/Event/NewKioskTraffic/Zip", serializedData);
        }

        // The whole statistics list is packed as one archive, so a single post carries all
        // entries.
        public void NewTerminalStatistics(List<KioskStatistics> kiosksStatistics)
        {
            var serializedData = ArchiverSerializer.ArchiveObject(kiosksStatistics);
            _sender.Post("/v1.0/Kiosk/Event/NewTerminalStatistics/Zip", serializedData);
        }

        public void NotClosedKioskLocks(List<KioskLosk> kiosksLocks)
        {
            var serializedData = ArchiverSerializer.ArchiveObject(kiosksLocks);
            _sender.Post("/v1.0/Kiosk/Event/NotClosedKioskLocks/Zip", serializedData);
        }

        public void SaveVotingStatistic(List<SurveyVoteData> voteData)
        {
            var serializedData = ArchiverSerializer.ArchiveObject(voteData);
            _sender.Post("/v1.0/Kiosk/Event/SaveVotingStatistic/Zip", serializedData);
        }

        public void SaveConfigConnectionHistory(ConnectionSettingsConfig settingsHistory)
        {
            var serializedData = ArchiverSerializer.ArchiveObject(settingsHistory);
            _sender.Post("/v1.0/Kiosk/Event/SaveConfigConnectionHistory/Zip", serializedData);
        }

        public void SendServiceStatistic(List<ServiceStatistic> serviceStatistics)
        {
            var serializedData = ArchiverSerializer.ArchiveObject(serviceStatistics);
            _sender.Post("/v1.0/Kiosk/Event/ServiceStatistic/Zip", serializedData);
        }

        #endregion


        #region Update Service

        public DateTime SynchronizeTime()
        {
            // Time synchronisation needs the kiosk certificate. Without it EnsureCanRequest throws
            // before any request is made.
            EnsureCanRequest();
            return _sender.GetDateTime("/v1.0/Kiosk/Update/SynchronizeTime");
        }

        public void UpdateSoftwareVersion(string version)
        {
            // Checks for the certificate, then wraps the version string in a SoftwareVersion
            // object and packs it.
            EnsureCanRequest();
            var softwareVersion = new Garvifen.BusinessObjects.SoftwareVersion.SoftwareVersion { Version = version };
            var serializedData = ArchiverSerializer.ArchiveObject(softwareVersion);
            _sender.Post("/v1.0/Kiosk/Update/UpdateSoftwareVersion/Zip", serializedData);
        }

        public void UpdateCellData(string cellData)
        {
            // Wraps the raw cell data string in a CellData model so it can be packed.
            var cellDataModel = new CellData { Data = cellData };
            var serializedData = ArchiverSerializer.ArchiveObject(cellDataModel);
            _sender.Post("/v1.0/Kiosk/Update/UpdateCell/Zip", serializedData);
        }

        public PlannedConnectResult DoPlannedConnect(PlannedConnectArgs args)
        {
            var serializedData = ArchiverSerializer.ArchiveObject(args);
            // The planned-connect arguments and result cross the wire in archived form on the v2.0
            // route.
            return _sender.Post<PlannedConnectResult, byte[]>("/v2.0/Kiosk/Update/DoPlannedConnect/Zip", serializedData);
        }

        public int GetCommandsCount()
        {
            // Returns how many commands are queued for this kiosk. GetCommand fetches them one at
            // a time.
            return _sender.GetInt("/v1.0/Kiosk/Update/CommandsCount");
        }

        public KioskCommand GetCommand()
        {
            return _sender.Get<KioskCommand>("/v1.0/Kiosk/Update/Command");
        }

        public void SetCommandStatus(KioskCommand kioskCommand)
        {
            // The command object, including its updated status, is packed before posting.
            var serializedData = ArchiverSerializer.ArchiveObject(kioskCommand);
            _sender.Post("/v1.0/Kiosk/Update/CommandStatus/Zip", serializedData);

        }

        public List<ServiceInfo> GetServicesInfo()
        {
            return _sender.Get<List<ServiceInfo>>("/v1.0/Kiosk/Update/ServicesInfo");
        }

        public List<ButtonInfo> GetButtonsInfo()
        {
            return _sender.Get<List<ButtonInfo>>("/v1.0/Kiosk/Update/ButtonsInfo");
        }

        public List<ButtonType> GetButtonsType()
        {
            return _sender.Get<List<ButtonType>>("/v1.0/Kiosk/Update/ButtonsType");
        }

        public List<StatisticType> GetStatisticsTypes()
        {
            return _sender.Get<List<StatisticType>>("/v1.0/Kiosk/Update/StatisticsTypes");
        }

        public List<User> GetUsers()
        {
            // Users come from the Setting route, not the Update route used by most lookups in this
            // region.
            return _sender.Get<List<User>>("/v1.0/Kiosk/Setting/User");
        }

        [Obsolete]
        public IEnumerable<User> GetUsersZip()
        {
            // Calls the same route and returns the same list as GetUsers.
            return _sender.Get<List<User>>("/v1.0/Kiosk/Setting/User");
        }

        public Kiosk GetKioskInfo()
        {
            return _sender.Get<Kiosk>("/v1.0/Kiosk/Update/KioskInfo");
        }

        public List<PlayListItem> GetPlayList()
        {
            return _sender.Get<List<PlayListItem>>("/v1.0/Kiosk/Update/PlayList");
        }

        public List<BigmirCurrencyRate> GetCurrencyRates()
        {
            return _sender.Get<List<BigmirCurrencyRate>>("/v1.0/Kiosk/Update/GetCurrencyRates");
        }

        public List<BigmirNews> GetNews()
        {
            return _sender.Get<List<BigmirNews>>("/v1.0/Kiosk/Update/News");
        }

        public List<BigmirWeather> GetWeather()
        {
            return _sender.Get<List<BigmirWeather>>("/v1.0/Kiosk/Update/Weather");
        }

        public Garvifen.BusinessObjects.SmtpSettings GetSmtpClient()
        {
            return _sender.Get<Garvifen.BusinessObjects.SmtpSettings>("/v1.0/Kiosk/Setting/SmtpClient");
        }

        public List<Address> GetAddressTable()
        {
            return _sender.Get<List<Address>>("/v1.0/Kiosk/Update/AddressTable");
        }

        public ServiceInfo GetServicesInfoItem(int servId)
        {
            return _sender.Get<ServiceInfo>("/v1.0/Kiosk/Update/ServicesInfoItem",
                new Parameter { Name = "servId", Value = servId });
        }

        // Returns the packed bytes unchanged. Unpacking is left to the caller, unlike
        // GetServicesInfoItem.
        public byte[] GetServicesInfoItemZip(int servId)
        {
            return _sender.GetByte("/v1.0/Kiosk/Update/ServicesInfoItemZip",
               new Parameter { Name = "servId", Value = servId });
        }

        public List<ServiceInfoHash> GetServicesInfoHash()
        {
            return _sender.Get<List<ServiceInfoHash>>("/v1.0/Kiosk/Update/ServicesInfoHash");
        }

        public byte[] GetServicesInfoHashZip()
        {
            return _sender.GetByte("/v1.0/Kiosk/Update/ServicesInfoHashZip");
        }

        public byte[] GetServicesInfoHashZip(GetServicesInfoHashArgs args)
        {
            // Posts the arguments and receives JSON text. Json.NET reads a Base64 JSON string back
            // into the byte array.
            var res = _sender.Post("/v1.0/Kiosk/Update/ServicesInfoHashZip/ServicesInfoHashByServices", args);
            return JsonConvert.DeserializeObject<byte[]>(res);
        }

        public List<ServicePageLangParam> GetLanguages()
        {
            return _sender.Get<List<ServicePageLangParam>>("/v1.0/Kiosk/Update/Languages");
        }

        public byte[] GetLanguagesZip()
        {
            return _sender.GetByte("/v1.0/Kiosk/Update/LanguagesZip");
        }

        public byte[] GetLanguagesBatchZip(int minUid)
        {
            // nameof makes the query parameter name "minUid".
            return _sender.GetByte("/v1.0/Kiosk/Update/LanguagesBatchZip", new Parameter { Name = nameof(minUid), Value = minUid });
        }

        public Dictionary<string, string> GetKioskInfoList()
        {
            return _sender.Get<Dictionary<string, string>>("/v1.0/Kiosk/Update/KioskInfoList");
        }

        public Dictionary<string, string> GetKioskInfoListZip()
        {
            // Calls the same route as GetKioskInfoList and returns the same dictionary.
            return _sender.Get<Dictionary<string, string>>("/v1.0/Kiosk/Update/KioskInfoList");
        }

        public GetVirtualTokensBinsListResponse GetVirtualTokensBinsListResponse(string tokensHash)
        {
            // The current tokens hash is sent so the server can compare it with its own list.
            return _sender.Get<GetVirtualTokensBinsListResponse>("/v1.0/Kiosk/Update/KioskInfoList/VirtualTokensBinsList", new Parameter { Name = nameof(tokensHash), Value = tokensHash });
        }

        public GetVirtualTokensBinsListResponse GetVirtualTokensBinsListResponseZip(string tokensHash)
        {
            // Same query as GetVirtualTokensBinsListResponse, but the reply is archived bytes
            // unpacked here.
            var serializedData = _sender.GetByte("/v1.0/Kiosk/Update/KioskInfoList/VirtualTokensBinsListZip", new Parameter { Name = nameof(tokensHash), Value = tokensHash });
            var archiver = new ArchiverSerializer<GetVirtualTokensBinsListResponse>();
            return archiver.ExtractObject(serializedData);
        }

        public GetActualSoftVersionsListResponse GetActualSoftVersionsListResponse(int softVersionTypeId)
        {
            return _sender.Get<GetActualSoftVersionsListResponse>("/v1.0/Kiosk/Update/ActualSoftVersionsList/GetActualSoftVersionsList", new Parameter { Name = nameof(softVersionTypeId), Value = softVersionTypeId });
        }

        public GetActualSoftVersionsListResponse GetActualSoftVersionsListResponseZip(int softVersionTypeId)
        {
            // Gets the packed version list for the given soft version type and unpacks it locally.
            var serializedData = _sender.GetByte("/v1.0/Kiosk/Update/ActualSoftVersionsList/GetActualSoftVersionsListZip", new Parameter { Name = nameof(softVersionTypeId), Value = softVersionTypeId });
            var archiver = new ArchiverSerializer<GetActualSoftVersionsListResponse>();
            return archiver.ExtractObject(serializedData);
        }

        public KioskToInfo GetKioskToInfoZip()
        {
            // Fetches the kiosk maintenance info as archived bytes and unpacks it into a
            // KioskToInfo.
            var serializedData = _sender.GetByte("/v1.0/Kiosk/Info/Kiosk/ToInfo/Zip");
            var archiver = new ArchiverSerializer<KioskToInfo>();
            return archiver.ExtractObject(serializedData);
        }

        public byte[] GetKioskMapZip()
        {
            return _sender.GetByte("/v1.0/Kiosk/Update/KioskMapZip");
        }

        public TerminalAd GetAd(int adId)
        {
            return _sender.Get<TerminalAd>("/v1.0/Kiosk/Update/Ad",
                            new Parameter { Name = "adId", Value = adId });
        }


        public List<Kiosk> GetKioskListForSite(bool approxCoordinates)
        {
            // The approxCoordinates flag is sent as a query parameter.
            return _sender.Get<List<Kiosk>>("/v1.0/Kiosk/Update/KioskListForSite",
                new Parameter { Name = "approxCoordinates", Value = approxCoordinates });
        }

        public List<SurveyQuestion> GetSurveyQuestions()
        {
            return _sender.Get<List<SurveyQuestion>>("/v1.0/Kiosk/Update/SurveyQuestions");
        }

        public List<SurveyProfiles> GetSurveyProfile()
        {
            return _sender.Get<List<SurveyProfiles>>("/v1.0/Kiosk/Update/SurveyProfile");
        }

        public List<SurveyProfileQuestion> GetSurveyProfileQuestions()
        {
            return _sender.Get<List<SurveyProfileQuestion>>("/v1.0/Kiosk/Update/SurveyProfileQuestions");
        }

        public List<BillAcceptInfo> GetBillAcceptInfos()
        {
            return _sender.Get<List<BillAcceptInfo>>("/v1.0/Kiosk/Update/BillAcceptInfos");
        }

        byte[] IUpdatesService.GenerateCertificate(CertificateGenerationArgs args)
        {
            // Called through IUpdatesService. Unlike ITerminalService.GenerateCertificate, it
            // posts to the NewKioskZip route without the UserInfo header or additional
            // authentication.
            var serializedArgs = ArchiverSerializer.ArchiveObject(args);
            // The reply is JSON text holding the certificate bytes as Base64, which the next line
            // turns back into a byte array.
            var res = _sender.Post<byte[]>("/v2.0/Kiosk/Command/GenerateCertificate/NewKioskZip", serializedArgs);
            return JsonConvert.DeserializeObject<byte[]>(res);
        }

        public ButtonInfo GetButtonInfo(int buttonId)
        {
            // Gets one button's packed info by id and unpacks it into a ButtonInfo.
            var serializedData = _sender.GetByte("/v1.0/Kiosk/Update//ButtonsInfo/GetButtonInfo/Zip", new Parameter { Name = nameof(buttonId), Value = buttonId });
            var archiver = new ArchiverSerializer<ButtonInfo>();
            return archiver.ExtractObject(serializedData);
        }

        public IEnumerable<ButtonHash> GetButtonHashes()
        {
            var serializedData = _sender.GetByte("/v1.0/Kiosk/Update/ButtonsInfo/GetButtonsHashes/Zip");
            // Unpacks the reply as a sequence of button hashes, which can be compared with local
            // buttons.
            var archiver = new ArchiverSerializer<IEnumerable<ButtonHash>>();
            return archiver.ExtractObject(serializedData);
        }

        public void SendLogs(int kioskCommandId, string fileName, byte[] data)
        {
            // Packs the raw log bytes before upload. The file is sent with the command id as
            // parameter id, so the server can link the logs to that command.
            var serializedData = ArchiverSerializer.ArchiveObject(data);
            _sender.PostFile("/v1.0/kiosk/update/logs/save", fileName, serializedData, new Parameter { Name = "id", Value = kioskCommandId });
        }

        public KioskApiResult<GetPaymentMethodsResponse> GetPaymentMethods(string posSerial)
        {
            // The POS serial is sent as a query parameter. The result is checked, so API errors
            // come back as data, not exceptions.
            return CheckResponse(_sender.GetSafe<GetPaymentMethodsResponse>("/v1.0/Kiosk/Update/PaymentMethods/Types", new Parameter { Name = "posSerial", Value = posSerial }));
        }

        public KioskApiResult<GetMultimediaResponse> GetMultimedia()
        {
            // Checked the same way as GetPaymentMethods.
            return CheckResponse(_sender.GetSafe<GetMultimediaResponse>("/v1.0/Kiosk/Update/Multimedia"));
        }

        public IEnumerable<PaymentDetailsDictionaryInfo> GetDetailsDictionary()
        {
            return _sender.Get<List<PaymentDetailsDictionaryInfo>>("/v1.0/Kiosk/Update/PaymentDetailsDictionary");
        }

        public IEnumerable<Garvifen.BusinessObjects.UiResources.UiResource> GetUiResources()
        {
            return _sender.Get<List<Garvifen.BusinessObjects.UiResources.UiResource>>("/v1.0/Kiosk/Update/UpdateUiResources");
        }

        public IEnumerable<string> GetBlacklistDetailsDictionary()
        {
            return _sender.Get<List<string>>("/v1.0/Kiosk/Update/PaymentDetailsDictionary/Blacklist");
        }

        public void SendSoftwareUpdateProgress(SoftwareUpdateProgress softwareUpdateProgress)
        {
            // Packs the progress object and posts the bytes to the CommandStatus route.
            var serializedData = ArchiverSerializer.ArchiveObject(softwareUpdateProgress);
            _sender.Post("/v1.0/Kiosk/Update/CommandStatus/SoftwareUpdateProgress", serializedData);
        }
        public void SendKioskConfig(ConfigFile configFile)
        {
            // The config file is packed before it is sent.
            var serializedData = ArchiverSerializer.ArchiveObject(configFile);
            _sender.Post("/v1.0/Kiosk/Update/KioskConfig/SendKioskConfig", serializedData);
        }

        public List<FirewallRule> GetFirewallRules()
        {
            return _sender.Get<List<FirewallRule>>("/v1.0/Kiosk/Update/Firewall/GetFirewallRules");
        }

        public List<EvaluationConfig> GetEvaluationConfig()
        {
            return _sender.Get<List<EvaluationConfig>>("/v1.0/Kiosk/Update/TerminalEvaluation/GetEvaluationConfig");
        }
        public void SendTerminalEvaluation(List<TerminalEvaluation> evaluations)
        {
            // Evaluations are posted as objects, without packing.
            _sender.Post("/v1.0/Kiosk/Update/TerminalEvaluation/SendTerminalEvaluation", evaluations);
        }

        public void SendBillReturnHistory(List<ReturnBillToHistory> returnBillToHistory)
        {
            _sender.Post("/v1.0/Kiosk/Update/SendReturnBillToHistory", returnBillToHistory);
        }

        public void SendBillMoveHistory(BillMoveHistoryDTO billMoveHistory)
        {
            _sender.Post("/v1.0/Kiosk/Bills/BillHitory/UpdateBillMoveHistory", billMoveHistory);
        }

        public byte[] GenerateNewCertificate(int kioskId, string certSerial)
        {
            // Only the serial and kiosk id are set, so Login and Password are null. Interpolating
            // nulls gives "||", and the UserInfo header becomes "fHw=".
            var args = new CertificateGenerationArgs
            {
                CertificateSerial = certSerial,
                KioskID = kioskId,
            };
            var serializedArgs = ArchiverSerializer.ArchiveObject(args);
            var headers = GetAdditionalCertificateGenerationHeaders(args);
            // isAdditionalAuthRequired asks the sender for its extra authentication, alongside the
            // UserInfo header.
            var res = _sender.Post<byte[]>("/v2.0/Kiosk/Command/GenerateNewCertificate/Zip", serializedArgs, headers, isAdditionalAuthRequired: true);
            return JsonConvert.DeserializeObject<byte[]>(res);
        }

        byte[] ITerminalService.GenerateCertificate(CertificateGenerationArgs args)
        {
            // A missing or empty serial means no existing certificate to renew, so the request
            // goes to the new-certificate route instead.
            if (string.IsNullOrEmpty(args.CertificateSerial))
            {
                return GenerateNewCertificate(args);
            }
            var serializedArgs = ArchiverSerializer.ArchiveObject(args);
            var headers = GetAdditionalCertificateGenerationHeaders(args);
            // Renewal posts to the GenerateCertificate route with the same UserInfo header and
            // additional authentication as the new-certificate path.
            var res = _sender.Post<byte[]>("/v2.0/Kiosk/Command/GenerateCertificate/Zip", serializedArgs, headers, isAdditionalAuthRequired: true);
            return JsonConvert.DeserializeObject<byte[]>(res);
        }

        private byte[] GenerateNewCertificate(CertificateGenerationArgs args)
        {
            // Does the same as the public GenerateNewCertificate, but takes the caller's full
            // arguments, so their login and password reach the UserInfo header.
            var serializedArgs = ArchiverSerializer.ArchiveObject(args);
            var headers = GetAdditionalCertificateGenerationHeaders(args);
            var res = _sender.Post<byte[]>("/v2.0/Kiosk/Command/GenerateNewCertificate/Zip", serializedArgs, headers, isAdditionalAuthRequired: true);
            return JsonConvert.DeserializeObject<byte[]>(res);
        }

        public void SendPaymentSignKey(PaymentSignCertificateArgs args)
        {
            var serializedData = ArchiverSerializer.ArchiveObject(args);
            // The payment signing key arguments are packed and posted on the v2.0 Command route.
            _sender.Post("/v2.0/Kiosk/Command/PaymentSignKey/Zip", serializedData);
        }

        public void SendKioskCommand(SendGenKioskCommandsArgs args)
        {
            var serializedData = ArchiverSerializer.ArchiveObject(args);
            // The generated kiosk commands are packed and posted to the Update route.
            _sender.Post("/v1.0/Kiosk/Update/SendKioskCommand/Zip", serializedData);
        }
        #endregion

        #region MessagesPoll Service

        public ClientConfirmationMessage PollClientConfirmationMessage(long payId)
        {
            // Asks for a client confirmation message for the payment, using the default timeout
            // rather than PollTimeout.
            return _sender.Get<ClientConfirmationMessage>("/v1.0/Kiosk/Messages/MessagePoll/GetClientConfirmationMessage",
                new Parameter { Name = "payId", Value = payId });
        }

        public MonoPushResponse Poll(MonoPushRequest request)
        {
            // Each Poll overload posts its request to a provider-specific Check route with
            // PollTimeout. Overload resolution on the request type decides which route is used.
            return _sender.Post<MonoPushResponse, MonoPushRequest>("/v1.0/Kiosk/Messages/MessagePoll/CheckMonoPushResponse", request, timeout: PollTimeout);
        }

        public TelriRenPushResponse Poll(TelriRenPushRequest request)
        {
            return _sender.Post<TelriRenPushResponse, TelriRenPushRequest>("/v1.0/Kiosk/Messages/MessagePoll/CheckTelriRenPushResponse", request, timeout: PollTimeout);
        }

        public MelsaTiaPushResponse Poll(MelsaTiaPushRequest request)
        {
            return _sender.Post<MelsaTiaPushResponse, MelsaTiaPushRequest>("/v1.0/Kiosk/Messages/MessagePoll/CheckMelsaTiaPushResponse", request, timeout: PollTimeout);
        }

        public BankPushResponse Poll(BankPushRequest request)
        {
            return _sender.Post<BankPushResponse, BankPushRequest>("/v1.0/Kiosk/Messages/MessagePoll/CheckBankPushResponse", request, timeout: PollTimeout);
        }

        public QrConfirmCashoutResponse Poll(QrConfirmCashoutRequest request)
        {
            return _sender.Post<QrConfirmCashoutResponse, QrConfirmCashoutRequest>("/v1.0/Kiosk/Messages/MessagePoll/CheckQrConfirmCashoutResponse", request, timeout: PollTimeout);
        }

        public TelegramIdentifcationResponse Poll(TelegramIdentifcationRequest request)
        {
            return _sender.Post<TelegramIdentifcationResponse, TelegramIdentifcationRequest>("/v1.0/Kiosk/Messages/MessagePoll/CheckTelegramIdentifcation", request, timeout: PollTimeout);
        }


        #endregion

        #region To do

        public List<KioskToDoItem> GetKioskToDoItems(GetToDoRequest request)
        {
            // To-do items are only fetched when the certificate is present. Otherwise
            // UnauthorizedAccessException is thrown before posting.
            EnsureCanRequest();
            return _sender.Post<List<KioskToDoItem>, GetToDoRequest>("/v1.0/Kiosk/KioskToDo/GetKioskToDoItems", request);
        }

        public void SentToDos(UpdateToDosRequest request)
        {
            // Sends the to-do updates as an object, with no certificate check.
            _sender.Post("/v1.0/Kiosk/KioskToDo/SendToDos", request);
        }
        #endregion

        public void SendServiceCardRegistration(ServiceCardRegistration registration)
        {
            // Registration is packed inline and posted to the /Zip route.
            _sender.Post("/v1.0/Kiosk/Setting/ServiceCard/Register/Zip", ArchiverSerializer.ArchiveObject(registration));
        }

        public ServiceCardListResponse GetServiceCards(string version)
        {
            EnsureCanRequest();
            // A null version is sent as an empty string, so the query parameter is always present.
            var serializedData = _sender.GetByte("/v1.0/Kiosk/Setting/ServiceCard/Zip",
                new Parameter { Name = "version", Value = version ?? string.Empty });
            var archiver = new ArchiverSerializer<ServiceCardListResponse>();
            return archiver.ExtractObject(serializedData);
        }

        public string GetServiceCardPepper()
        {
            EnsureCanRequest();
            // Returns null when the sender returns no response object. Otherwise it returns the
            // pepper string from the reply.
            var response = _sender.Get<ServiceCardPepperResponse>("/v1.0/Kiosk/Setting/ServiceCard/Pepper");
            return response?.Pepper;
        }

        public List<ServiceCardInfo> LookupServiceCard(string cardHash)
        {
            EnsureCanRequest();
            // Sends only the card hash, wrapped in a lookup request. The server returns every
            // matching card info.
            return _sender.Post<List<ServiceCardInfo>, ServiceCardLookupRequest>(
                "/v1.0/Kiosk/Setting/ServiceCard/Lookup",
                new ServiceCardLookupRequest { CardHash = cardHash });
        }

        public OutValidateArgs PhoneNumberVerificationRequest(InValidateArgs inRequestArgs)
        {
            // Phone verification has an object route and a /Zip route. The /Zip variant takes
            // bytes the caller has already packed.
            return _sender.Post<OutValidateArgs, InValidateArgs>("/v1.0/Kiosk/ClientVerification/PhoneNumberVerification", inRequestArgs);
        }

        public OutValidateArgs PhoneNumberVerificationRequestZip(byte[] inRequestArgs)
        {
            return _sender.Post<OutValidateArgs, byte[]>("/v1.0/Kiosk/ClientVerification/PhoneNumberVerification/Zip", inRequestArgs);
        }

        public UpdateUsedCnsReponse UpdateUsedCns(UpdateUsedCnsRequest request)
        {
            // Reports the used CNs and returns the server's reply unchanged.
            return _sender.Post<UpdateUsedCnsReponse, UpdateUsedCnsRequest>(
                "/v1.0/Kiosk/ClientVerification/PhoneNumberVerification/UpdateUsedCns", request);
        }

        public OutValidateArgs ConfirmClientFullNameRequest(InValidateArgs inRequestArgs)
        {
            // Same object and /Zip pairing as the phone verification routes.
            return _sender.Post<OutValidateArgs, InValidateArgs>("/v1.0/Kiosk/ClientFullName/ConfirmClientFullName", inRequestArgs);
        }

        public OutValidateArgs ConfirmClientFullNameRequestZip(byte[] inRequestArgs)
        {
            return _sender.Post<OutValidateArgs, byte[]>("/v1.0/Kiosk/ClientFullName/ConfirmClientFullName/Zip", inRequestArgs);
        }

        public OutPosValidateArgs PosValidateRequest(InPosValidateArgs inRequestArgs)
        {
            return _sender.Post<OutPosValidateArgs, InPosValidateArgs>("/v1.0/Kiosk/Payment/PosValidate", inRequestArgs);
        }

        public OutPosValidateArgs PosValidateZipRequest(InPosValidateArgs inRequestArgs)
        {
            // Unlike PosValidateRequest, this variant packs the arguments itself before posting.
            return _sender.Post<OutPosValidateArgs, byte[]>("/v1.0/Kiosk/Payment/PosValidate/Zip", ArchiverSerializer.ArchiveObject(inRequestArgs));
        }

        // Returns the hash info of the Zalletia images from the server.
        public List<ZalletiaImageHashInfo> GetZalletiaImagesHashInfo() =>
            _sender.Get<List<ZalletiaImageHashInfo>>("/v1.0/Kiosk/Images/ZalletiaImage/ZalletiaEmittersList");

        // Joins the names with commas into one query parameter, so ["a.png","b.png"] becomes
        // "a.png,b.png". A null list makes string.Join throw ArgumentNullException.
        public List<ZalletiaImageInfo> GetZalletiaImageInfo(List<string> fileNames) =>
            _sender.Get<List<ZalletiaImageInfo>>("/v1.0/Kiosk/Images/ZalletiaImage/ZalletiaEmittersImages",
                new Parameter { Name = "fileNames", Value = string.Join(",", fileNames) });

        public RefundPaymentsResponse RefundPayment(RefundPaymentsRequest request)
        {
            // Uses the sender's PostWithTryDeserialize, not Post, for the refund request.
            return _sender.PostWithTryDeserialize<Garvifen.BusinessObjects.RefundPaymentData.RefundPaymentsResponse, Garvifen.BusinessObjects.RefundPaymentData.RefundPaymentsRequest>(
                "/v1.0/Kiosk/Payment/Refund/RefundPayment", request);
        }

        public RefundSmsConfirmResponse RefundPaymentSmsConfirm(RefundSmsConfirmRequest request)
        {
            // Uses the same PostWithTryDeserialize call for the SMS confirmation step of a refund.
            return _sender.PostWithTryDeserialize<RefundSmsConfirmResponse, RefundSmsConfirmRequest>(
                "/v1.0/Kiosk/Payment/Refund/RefundPaymentSmsConfirm", request);
        }

        #region Private methods

        // Does no work. The sender and RestClient are not touched here.
        public void Dispose()
        {
        }

        private static Dictionary<string, string> GetAdditionalCertificateGenerationHeaders(CertificateGenerationArgs args)
        {
            // The only extra header is UserInfo, built from the login and password in the
            // arguments.
            return new Dictionary<string, string>
            {
                {"UserInfo", GetUserInfo(args.Login, args.Password)}
            };
        }

        private static string GetUserInfo(string login, string password)
        {
            Encoding encoding = Encoding.UTF8;
            // Joins login and password with "||" and Base64-encodes the UTF-8 bytes. For example,
            // login "a" and password "b" give "a||b", which becomes "YXx8Yg==".
            return Convert.ToBase64String(encoding.GetBytes($"{login}||{password}"));
        }

        #endregion

        #region IPayoutService

        public void DeliverPayout(Payout payout)
        {
            // Posts the payout as an object. DeliverPayoutZip sends bytes the caller has already
            // packed.
            _sender.Post("/v1.0/Kiosk/Payout/PayoutDelivery", payout);
        }

        public void DeliverPayoutZip(byte[] payout)
        {
            _sender.Post("/v1.0/Kiosk/Payout/PayoutDelivery/Zip", payout);
        }
        #endregion


        #region IPersonalAreaService

        private void EnsureCanRequest()
        {
            // Guards the calls that need the kiosk certificate, using the sender's HasCert flag.
            if (!_sender.HasCert)
            {
                throw new UnauthorizedAccessException("Неможливо здійснити запит. Відсутній сертифікат!");
            }
        }


        public KioskApiResult Login(LoginRequest loginRequestModel)
        {
            // CheckResponse throws only for replies that are neither a success nor an
            // ErrorResponse. A rejected login comes back with Error set.
            var response = CheckResponse(
                _sender.PostSafe<SessionResponse, LoginRequest>(
                    "/v1.0/kiosk/client/login", loginRequestModel));
            // Stores the session token only on success. A failed login leaves any earlier token in
            // place.
            if (!response.Error)
            {
                AddPersonalAreaAuthenticationHeader(response.Data.SessionGuid);
            }

            return response;
        }

        public KioskApiResult Register(PhoneNumberRequest request)
        {
            // Registration starts a session the same way as Login, and its token is stored for
            // RegisterFinish to follow.
            var response =
                CheckResponse(_sender.PostSafe<SessionResponse, PhoneNumberRequest>(
                    "/v1.0/kiosk/client/register", request));
            if (!response.Error)
            {
                AddPersonalAreaAuthenticationHeader(response.Data.SessionGuid);
            }

            return response;
        }

        public KioskApiResult RegisterFinish(RegisterFinishRequest registerFinishRequest)
        {
            // Completes registration within the session started by Register. No new token is
            // stored.
            return CheckResponse(
                _sender.PostSafe<BaseApiResponse, RegisterFinishRequest>(
                    "/v1.0/kiosk/client/registerfinish", registerFinishRequest));
        }

        public KioskApiResult ForgotPassword(PhoneNumberRequest request)
        {
            // Keeps the raw container so it can be checked again for the return value.
            var response = _sender.PostSafe<SessionResponse, PhoneNumberRequest>(
                "/v1.0/kiosk/client/forgotpassword", request);
            var response1 = CheckResponse<SessionResponse>(response);
            // On success, the session token from the reply is stored for ForgotPasswordFinish.
            if (!response1.Error)
            {
                AddPersonalAreaAuthenticationHeader(response1.Data.SessionGuid);
            }

            // Rebuilds the result from the same container, so it matches response1 in its error
            // state and data.
            return CheckResponse<SessionResponse>(response);
        }

        public KioskApiResult ForgotPasswordFinish(ForgotPasswordFinishRequest forgotPasswordFinishRequest)
        {
            // Finishes password recovery within the session opened by ForgotPassword.
            return CheckResponse(
                _sender.PostSafe<BaseApiResponse, ForgotPasswordFinishRequest>(
                    "/v1.0/kiosk/client/forgotpasswordfinish", forgotPasswordFinishRequest));
        }

        public KioskApiResult<ClientResponse> GetClient()
        {
            // Gets the client's profile for the current session.
            return CheckResponse(
                _sender.GetSafe<ClientResponse>("/v1.0/kiosk/client"));
        }

        public KioskApiResult EditClient(EditClientRequest clientDataRequest)
        {
            return CheckResponse(
                _sender.PostSafe<BaseApiResponse, EditClientRequest>(
                    "/v1.0/kiosk/client", clientDataRequest));
        }

        public KioskApiResult ChangePassword(ChangePasswordRequest changePasswordRequest)
        {
            return CheckResponse(
                _sender.PostSafe<BaseApiResponse, ChangePasswordRequest>(
                    "/v1.0/kiosk/client/changepassword", changePasswordRequest));
        }

        public KioskApiResult<PaidPaymentsResponse> GetPayments()
        {
            return CheckResponse(
                _sender.GetSafe<PaidPaymentsResponse>("/v1.0/kiosk/client/payment"));
        }

        public KioskApiResult<PaidKoshikPaymentsResponse> GetKoshikPaidPayments()
        {
            return CheckResponse(
                _sender.GetSafe<PaidKoshikPaymentsResponse>("/v1.0/kiosk/client/payment/koshik"));
        }

        public KioskApiResult<KoshikCodesResponse> GetKoshikPaymentCodes()
        {
            return CheckResponse(
                _sender.GetSafe<KoshikCodesResponse>("/v1.0/kiosk/client/payment/koshik/codes"));
        }

        public KioskApiResult<PaymentStatusResponse> PaymentStatus(PaymentIdRequest request)
        {
            // This call uses the v1.1 route, unlike the other personal-area calls.
            return CheckResponse(
                _sender.PostSafe<PaymentStatusResponse, PaymentIdRequest>("/v1.1/kiosk/client/payment/status", request));
        }

        public KioskApiResult SavePaymentAsTemplate(PaymentIdRequest request)
        {
            return CheckResponse(
                _sender.PostSafe<BaseApiResponse, PaymentIdRequest>("/v1.0/kiosk/client/payment/save", request));
        }

        public KioskApiResult<GetPaymentTemplateResponse> GetPaymentTemplate(PaymentTemplateIdRequest request)
        {
            // nameof makes the query names "PaymentTemplateId" and "IsMultiple", taken from the
            // request's properties.
            return CheckResponse(
                _sender.GetSafe<GetPaymentTemplateResponse>("/v1.0/kiosk/client/payment/template",
                    new[]
                    {
                        new Parameter { Name = nameof(request.PaymentTemplateId), Value = request.PaymentTemplateId },
                        new Parameter { Name = nameof(request.IsMultiple), Value = request.IsMultiple }
                    })
            );
        }

        public KioskApiResult<GetAllPaymentTemplatesResponse> GetPaymentsTemplatesAll(bool multiple)
        {
            // The multiple flag is sent as query parameter multiple.
            return CheckResponse(
                _sender.GetSafe<GetAllPaymentTemplatesResponse>(
                    "/v1.0/kiosk/client/payment/template/all",
                    new[]
                    {
                        new Parameter {Name = "multiple", Value = multiple}
                    })
                );
        }

        public KioskApiResult CreatePaymentTemplate(CreatePaymentTemplateRequest templatesRequest)
        {
            return CheckResponse(
                _sender.PostSafe<BaseApiResponse, CreatePaymentTemplateRequest>(
                    "/v1.0/kiosk/client/payment/template",
                    templatesRequest));
        }

        public KioskApiResult UpdatePaymentTemplate(UpdatePaymentTemplateRequest updateTemplateRequest)
        {
            return CheckResponse(
                _sender.PostSafe<BaseApiResponse, UpdatePaymentTemplateRequest>(
                    "/v1.0/kiosk/client/payment/template/update",
                    updateTemplateRequest));
        }

        public KioskApiResult DeletePaymentTemplate(PaymentTemplateIdRequest request)
        {
            return CheckResponse(
                _sender.PostSafe<BaseApiResponse, PaymentTemplateIdRequest>(
                    "/v1.0/kiosk/client/payment/template/delete",
                    request));
        }

        private static KioskApiResult<T> CheckResponse<T>(ResponseContainer<T> response)
            where T : BaseApiResponse
        {
            // Builds the error state with the non-generic overload, so the success, error and
            // exception rules are the same for every response type.
            var result = new KioskApiResult<T>(CheckResponse((ResponseContainer)response));
            if (!result.Error)
            {
                // Explicit cast. A base response of another type would throw InvalidCastException.
                // Data stays unset on an error result.
                result.Data = (T)response.BaseResponse;
            }

            return result;
        }

        private static KioskApiResult CheckResponse(ResponseContainer response)
        {
            // Checked first, so a reply with code 100 counts as success even if its type is
            // ErrorResponse. A null container or base response fails this test and falls through.
            if (response?.BaseResponse?.ResponseCode == 100)
            {
                return new KioskApiResult { Error = false };
            }
            // Copies the message, raw body and code into the error info. The code is cast to
            // ApiStatusCode as it is, so a code of 7 becomes (ApiStatusCode)7 whether or not the
            // enum names it.
            if (response?.BaseResponse is ErrorResponse errorResp)
            {
                return new KioskApiResult
                {
                    Error = true,
                    ErrorInfo = new KioskApiError
                    {
                        Message = errorResp.Message,
                        StatusCode = (ApiStatusCode)errorResp.ResponseCode,
                        RawResponse = response.RawResponse
                    }
                };
            }

            // Anything else, including a null container, ends here. The raw body and HTTP status
            // are passed on when they exist, and null otherwise.
            throw new ServerCommunicationException(response?.RawResponse, response?.HttpStatusCode);
        }

        private void AddPersonalAreaAuthenticationHeader(string token)
        {
            // An empty or null token never overwrites a stored one, so a success without a
            // SessionGuid keeps the previous session.
            if (!string.IsNullOrEmpty(token))
            {
                _sessionStorage.Token = token;
            }
        }

        public int? GetTimeout(KioskPropertyKeys key)
        {
            // A cached entry is returned even when it is null, so the database is read at most
            // once per key.
            if (_timeoutsCache.TryGetValue(key, out int? val)) return val;
            // Yields null when the data source or the property is missing. That null is cached and
            // returned like any other value.
            val = _dbKioskData?.GetKioskProperty(key)?.GetValue<int>();
            _timeoutsCache[key] = val;
            return val;
        }
        
        #endregion
    }
}
