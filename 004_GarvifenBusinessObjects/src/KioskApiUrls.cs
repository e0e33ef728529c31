/*
 * Collects the relative routes a kiosk client uses to reach the server, grouped by area. The areas
 * are payments, cassettes, bank, events, certificates, settings, updates, client accounts,
 * verification, message polling, payouts, images and to-do items. Every value is a compile-time
 * constant that starts with an API version segment such as /v1.0, /v1.1 or /v2.0. Many routes come
 * in pairs, where a second constant reaches a separate route marked with Zip. Each member of a
 * pair is its own literal, so editing one leaves the other unchanged.
 */
namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// These are const fields, so their text is copied into each calling assembly at build time; a
    /// changed route reaches callers only after they are recompiled. The leading slash also
    /// matters: resolved against a base System.Uri, a path starting with / replaces any path
    /// already on the base address.
    /// </summary>
    public class KioskApiUrls
    {
        /// <summary>
        /// Payment routes sit under /v1.0/Kiosk/Payment. Most Zip forms here add a trailing /Zip
        /// segment, so the plain and Zip routes differ only by that segment.
        /// </summary>
        public const string Validate = "/v1.0/Kiosk/Payment/Validate";
        public const string ValidateZip = "/v1.0/Kiosk/Payment/Validate/Zip";
        public const string ServicesForTerminalPayment = "/v1.0/Kiosk/Payment/ServicesForTerminalPayment";
        public const string ServiceParameters = "/v1.0/Kiosk/Payment/ServiceParameters";
        public const string SendPaymentNotification = "/v1.0/Kiosk/Payment/SendPaymentNotification";
        public const string SendPaymentNotificationZip = "/v1.0/Kiosk/Payment/SendPaymentNotification/Zip";
        public const string PaymentBatch = "/v1.0/Kiosk/Payment/Batch";
        /// <summary>
        /// The batch route comes in three forms. PaymentBatch is on v1.0 and PaymentBatchV2 is on
        /// v2.0, while PaymentBatchZip stays on v1.0 rather than following the V2 route.
        /// </summary>
        public const string PaymentBatchV2 = "/v2.0/Kiosk/Payment/Batch";
        public const string PaymentBatchZip = "/v1.0/Kiosk/Payment/Batch/Zip";
        public const string PaymentInfo = "/v1.0/Kiosk/Payment/Info";

        /// <summary>
        /// This is not a /Zip form of PaymentInfo. It is on v2.0 and ends in GetAllZip under Info,
        /// with Zip joined to the last segment instead of added as its own segment.
        /// </summary>
        public const string GetPaymentsInfoZip = "/v2.0/Kiosk/Payment/Info/GetAllZip";

        public const string GetPaymentsByNcpId = "/v1.0/Kiosk/Payment/Info/GetPaymentsByNcpId";
        public const string ClientByPhone = "/v1.0/Kiosk/Payment/Info/ClientByPhone";
        public const string GetPaymentReceipts = "/v2.0/Kiosk/Payment/Receipt";
        public const string GetPaymentReceiptsByNcpId = "/v2.0/Kiosk/Payment/Receipt/ReceiptByNcpId";
        /// <summary>
        /// The Ncp group lives under Payment/Ncp, with a plain and a /Zip form for each route. The
        /// CheckNcpStatusNcp constants point at a route named CheckNcp, so constant name and path
        /// text do not match.
        /// </summary>
        public const string ValidateNcp = "/v1.0/Kiosk/Payment/Ncp/ValidateNcp";
        public const string ValidateNcpZip = "/v1.0/Kiosk/Payment/Ncp/ValidateNcp/Zip";
        public const string StartNcp = "/v1.0/Kiosk/Payment/Ncp/StartNcp";
        public const string StartNcpZip = "/v1.0/Kiosk/Payment/Ncp/StartNcp/Zip";
        public const string ConfirmNcp = "/v1.0/Kiosk/Payment/Ncp/ConfirmNcp";
        public const string ConfirmNcpZip = "/v1.0/Kiosk/Payment/Ncp/ConfirmNcp/Zip";
        public const string CheckNcpStatusNcp = "/v1.0/Kiosk/Payment/Ncp/CheckNcp";
        public const string CheckNcpStatusNcpZip = "/v1.0/Kiosk/Payment/Ncp/CheckNcp/Zip";
        public const string EncashmentCheck = "/v1.0/Kiosk/Payment/EncashmentCheck";
        public const string DisableCurrentСertificate = "/v1.0/Kiosk/Payment/DisableCurrentСertificate";
        public const string DeliveryPayment = "/v1.0/Kiosk/Payment/Delivery";
        public const string DeliveryPaymentZip = "/v1.0/Kiosk/Payment/Delivery/Zip";

        /// <summary>
        /// Cassette routes differ in version. Closing uses v2.0 for both plain and Zip forms while
        /// opening uses v1.0, and snapshots sit under Kiosk/CassetteSnapshot rather than under
        /// Payment.
        /// </summary>
        public const string CloseCassette = "/v2.0/Kiosk/Payment/Cassette/Close";
        public const string OpenCassette = "/v1.0/Kiosk/Payment/Cassette/Open";
        public const string CloseCassetteZip = "/v2.0/Kiosk/Payment/Cassette/Close/Zip";
        public const string SendCassetteSnapshot = "/v1.0/Kiosk/CassetteSnapshot/Send";
        public const string SendCassetteSnapshotZip = "/v1.0/Kiosk/CassetteSnapshot/Send/Zip";
        public const string OpenCassetteZip = "/v1.0/Kiosk/Payment/Cassette/Open/Zip";

        public const string Bank = "/v1.0/Kiosk/Payment/Bank";

        /// <summary>
        /// GetPaymentTemplate is on v2.0, while the Bank routes around it are on v1.0.
        /// </summary>
        public const string GetPaymentTemplate = "/v2.0/Kiosk/Payment/Bank/GetPaymentTemplate";

        public const string GetPayerInfoByPhoneNumber = "/v1.0/Kiosk/Payment/Bank/GetPayerInfoByPhoneNumber";

        /// <summary>
        /// Kiosk info and event routes. NewEventLogZip has no plain counterpart, and Leads has no
        /// Zip form.
        /// </summary>
        public const string Kiosk = "/v1.0/Kiosk/Info/Kiosk";
        public const string KioskToInfo = "/v1.0/Kiosk/Info/Kiosk/ToInfo";
        public const string KioskToInfoZip = "/v1.0/Kiosk/Info/Kiosk/ToInfo/Zip";
        public const string KioskDevicesChanged = "/v1.0/Kiosk/Event/KioskDevicesChanged";
        public const string KioskDevicesChangedZip = "/v1.0/Kiosk/Event/KioskDevicesChanged/Zip";
        public const string NewEventLogEntry = "/v1.0/Kiosk/Event/NewEventLogEntry";
        public const string NewEventLogEntryZip = "/v1.0/Kiosk/Event/NewEventLogEntry/Zip";
        public const string NewEventLogZip = "/v1.0/Kiosk/Event/NewEventLog/Zip";
        public const string NewKioskTraffic = "/v1.0/Kiosk/Event/NewKioskTraffic";
        public const string NewKioskTrafficZip = "/v1.0/Kiosk/Event/NewKioskTraffic/Zip";
        public const string NewTerminalStatistics = "/v1.0/Kiosk/Event/NewTerminalStatistics";
        public const string NewTerminalStatisticsZip = "/v1.0/Kiosk/Event/NewTerminalStatistics/Zip";
        public const string NotClosedKioskLocks = "/v1.0/Kiosk/Event/NotClosedKioskLocks";
        public const string NotClosedKioskLocksZip = "/v1.0/Kiosk/Event/NotClosedKioskLocks/Zip";
        public const string SaveConfigConnectionHistory = "/v1.0/Kiosk/Event/SaveConfigConnectionHistory";
        public const string Leads = "/v1.0/Kiosk/Event/Leads";
        public const string SaveConfigConnectionHistoryZip = "/v1.0/Kiosk/Event/SaveConfigConnectionHistory/Zip";
        public const string SaveVotingStatistic = "/v1.0/Kiosk/Event/SaveVotingStatistic";
        public const string SaveVotingStatisticZip = "/v1.0/Kiosk/Event/SaveVotingStatistic/Zip";

        /// <summary>
        /// Certificate commands: GenerateCertificate and GenerateNewCertificate are on v2.0, while
        /// GenerateNewSignedCertificate is on v1.0. The new-kiosk form hangs off the
        /// GenerateCertificate path as NewKioskZip, not as a /Zip segment.
        /// </summary>
        public const string GenerateCertificate = "/v2.0/Kiosk/Command/GenerateCertificate";
        public const string GenerateCertificateZip = "/v2.0/Kiosk/Command/GenerateCertificate/Zip";
        public const string GenerateNewCertificate = "/v2.0/Kiosk/Command/GenerateNewCertificate";
        public const string GenerateNewCertificateZip = "/v2.0/Kiosk/Command/GenerateNewCertificate/Zip";

        public const string GenerateCertificateForNewKioskZip = "/v2.0/Kiosk/Command/GenerateCertificate/NewKioskZip";

        public const string GenerateNewSignedCertificate = "/v1.0/Kiosk/Command/GenerateNewSignedCertificate";
        public const string GenerateNewSignedCertificateZip = "/v1.0/Kiosk/Command/GenerateNewSignedCertificate/Zip";

        public const string SmtpClient = "/v1.0/Kiosk/Setting/SmtpClient";
        public const string User = "/v1.0/Kiosk/Setting/User";
        /// <summary>
        /// ServiceCards already points at a route ending in /Zip even though its name lacks Zip.
        /// None of these constants gives a plain form of it.
        /// </summary>
        public const string ServiceCards = "/v1.0/Kiosk/Setting/ServiceCard/Zip";
        public const string ServiceCardPepper = "/v1.0/Kiosk/Setting/ServiceCard/Pepper";
        public const string ServiceCardLookup = "/v1.0/Kiosk/Setting/ServiceCard/Lookup";
        public const string ServiceCardRegisterZip = "/v1.0/Kiosk/Setting/ServiceCard/Register/Zip";

        /// <summary>
        /// In the update routes, some Zip variants join Zip to the last segment
        /// (ServicesInfoHashZip, LanguagesZip, ServicesInfoItemZip), while others such as
        /// UpdateCellZip add a /Zip segment. A Zip path therefore cannot be built from the plain
        /// one by a single rule.
        /// </summary>
        public const string AddressTable = "/v1.0/Kiosk/Update/AddressTable";
        public const string Ad = "/v1.0/Kiosk/Update/Ad";
        public const string BillAcceptInfos = "/v1.0/Kiosk/Update/BillAcceptInfos";
        public const string ButtonsInfo = "/v1.0/Kiosk/Update/ButtonsInfo";
        public const string ButtonInfoZip = "/v1.0/Kiosk/Update//ButtonsInfo/GetButtonInfo/Zip";
        public const string ButtonsHashesZip = "/v1.0/Kiosk/Update/ButtonsInfo/GetButtonsHashes/Zip";
        public const string ButtonsType = "/v1.0/Kiosk/Update/ButtonsType";
        public const string Command = "/v1.0/Kiosk/Update/Command";
        public const string CommandsCount = "/v1.0/Kiosk/Update/CommandsCount";
        public const string CommandStatus = "/v1.0/Kiosk/Update/CommandStatus";
        public const string CommandStatusZip = "/v1.0/Kiosk/Update/CommandStatus/Zip";
        public const string GetCurrencyRates = "/v1.0/Kiosk/Update/GetCurrencyRates";

        /// <summary>
        /// DoPlannedConnect and its Zip form are on v2.0, while the neighbouring Update routes are
        /// on v1.0.
        /// </summary>
        public const string DoPlannedConnect = "/v2.0/Kiosk/Update/DoPlannedConnect";
        public const string DoPlannedConnectZip = "/v2.0/Kiosk/Update/DoPlannedConnect/Zip";

        public const string KioskInfo = "/v1.0/Kiosk/Update/KioskInfo";
        public const string KioskInfoList = "/v1.0/Kiosk/Update/KioskInfoList";
        /// <summary>
        /// These constant names end in Response but the paths do not. The path text is what has to
        /// match the server route.
        /// </summary>
        public const string GetVirtualTokensBinsListResponse = "/v1.0/Kiosk/Update/KioskInfoList/VirtualTokensBinsList";
        public const string GetVirtualTokensBinsListResponseZip = "/v1.0/Kiosk/Update/KioskInfoList/VirtualTokensBinsListZip";
        public const string GetActualSoftVersionsListResponse = "/v1.0/Kiosk/Update/ActualSoftVersionsList/GetActualSoftVersionsList";
        public const string GetActualSoftVersionsListResponseZip = "/v1.0/Kiosk/Update/ActualSoftVersionsList/GetActualSoftVersionsListZip";
        public const string KioskListForSite = "/v1.0/Kiosk/Update/KioskListForSite";
        public const string KioskMapZip = "/v1.0/Kiosk/Update/KioskMapZip";
        public const string LanguagesBatchZip = "/v1.0/Kiosk/Update/LanguagesBatchZip";
        public const string Languages = "/v1.0/Kiosk/Update/Languages";
        public const string LanguagesZip = "/v1.0/Kiosk/Update/LanguagesZip";

        public const string News = "/v1.0/Kiosk/Update/News";
        public const string PlayList = "/v1.0/Kiosk/Update/PlayList";
        public const string ServicesInfo = "/v1.0/Kiosk/Update/ServicesInfo";
        public const string ServicesInfoHash = "/v1.0/Kiosk/Update/ServicesInfoHash";
        public const string ServicesInfoHashZip = "/v1.0/Kiosk/Update/ServicesInfoHashZip";
        /// <summary>
        /// Its path begins with the ServicesInfoHashZip route text, written out in full rather than
        /// built from that constant. A change to one is therefore not picked up by the other.
        /// </summary>
        public const string ServicesInfoHashByServicesZip = "/v1.0/Kiosk/Update/ServicesInfoHashZip/ServicesInfoHashByServices";
        public const string ServicesInfoItem = "/v1.0/Kiosk/Update/ServicesInfoItem";
        public const string ServicesInfoItemZip = "/v1.0/Kiosk/Update/ServicesInfoItemZip";
        public const string StatisticsTypes = "/v1.0/Kiosk/Update/StatisticsTypes";
        public const string SurveyProfile = "/v1.0/Kiosk/Update/SurveyProfile";
        public const string SurveyProfileQuestions = "/v1.0/Kiosk/Update/SurveyProfileQuestions";
        public const string SurveyQuestions = "/v1.0/Kiosk/Update/SurveyQuestions";
        public const string SynchronizeTime = "/v1.0/Kiosk/Update/SynchronizeTime";
        public const string UpdateCell = "/v1.0/Kiosk/Update/UpdateCell";
        public const string UpdateCellZip = "/v1.0/Kiosk/Update/UpdateCell/Zip";
        public const string UpdateSoftwareVersion = "/v1.0/Kiosk/Update/UpdateSoftwareVersion";
        public const string UpdateSoftwareVersionZip = "/v1.0/Kiosk/Update/UpdateSoftwareVersion/Zip";
        public const string Weather = "/v1.0/Kiosk/Update/Weather";
        public const string Ping = "/v1.0/Kiosk/Update/Ping";

        /// <summary>
        /// Client account routes use a lowercase kiosk/client prefix, unlike the Kiosk prefix used
        /// elsewhere. ClientPaymentStatus is the only route here on v1.1.
        /// </summary>
        public const string ClientRegister = "/v1.0/kiosk/client/register";
        public const string ClientRegisterFinish = "/v1.0/kiosk/client/registerfinish";
        public const string ClientLogin = "/v1.0/kiosk/client/login";
        public const string ClientForgotPassword = "/v1.0/kiosk/client/forgotpassword";
        public const string ClientForgotPasswordFinish = "/v1.0/kiosk/client/forgotpasswordfinish";
        public const string Client = "/v1.0/kiosk/client";
        public const string ClientChangePassword = "/v1.0/kiosk/client/changepassword";
        public const string ClientPaidPayments = "/v1.0/kiosk/client/payment";
        /// <summary>
        /// ClientPaidPaymentsKoshik and ClientPaymentsKoshik share the payment/koshik prefix; the
        /// second adds /codes.
        /// </summary>
        public const string ClientPaidPaymentsKoshik = "/v1.0/kiosk/client/payment/koshik";
        public const string ClientPaymentsKoshik = "/v1.0/kiosk/client/payment/koshik/codes";
        public const string ClientPaymentTemplate = "/v1.0/kiosk/client/payment/template";
        public const string UpdateClientPaymentTemplate = "/v1.0/kiosk/client/payment/template/update";
        public const string DeleteClientPaymentTemplate = "/v1.0/kiosk/client/payment/template/delete";
        public const string ClientPaymentTemplates = "/v1.0/kiosk/client/payment/template/all";
        public const string ClientPaymentStatus = "/v1.1/kiosk/client/payment/status";
        public const string ClientPaymentSaveAsTemplate = "/v1.0/kiosk/client/payment/save";

        /// <summary>
        /// Also lowercase, and under kiosk/update/logs rather than the Kiosk/Update prefix the
        /// other update routes use.
        /// </summary>
        public const string SaveLogs = "/v1.0/kiosk/update/logs/save";

        public const string ServiceVerification = "/v1.0/Kiosk/Payment/Verification/Services";
        public const string VerificationFieldsToFill = "/v1.0/Kiosk/Payment/Verification/FieldsToFill";
        public const string VerificationLiveFields = "/v1.0/Kiosk/Payment/Verification/LiveFields";
        public const string VerificationValidateFields = "/v1.0/Kiosk/Payment/Verification/ValidateFields";

        /// <summary>
        /// The payment method type, multimedia, payment details dictionary and UI resource routes
        /// are all v1.0 Update routes with no Zip form.
        /// </summary>
        public const string PaymentMethodTypes = "/v1.0/Kiosk/Update/PaymentMethods/Types";

        public const string Multimedia = "/v1.0/Kiosk/Update/Multimedia";

        public const string PaymentDetailsDictionary = "/v1.0/Kiosk/Update/PaymentDetailsDictionary";
        public const string BlacklistPaymentDetailsDictionary = "/v1.0/Kiosk/Update/PaymentDetailsDictionary/Blacklist";

        public const string UiResources = "/v1.0/Kiosk/Update/UpdateUiResources";

        /// <summary>
        /// Nested under the CommandStatus route path, but held as a separate literal.
        /// </summary>
        public const string SendSoftwareUpdateProgress = "/v1.0/Kiosk/Update/CommandStatus/SoftwareUpdateProgress";

        public const string GetCardNumberFromToken = "/v1.0/Kiosk/Payment/Bank/GetCardNumberFromToken";

        public const string GetClientConfirmationMessage = "/v1.0/Kiosk/Messages/MessagePoll/GetClientConfirmationMessage";

        /// <summary>
        /// Phone number verification and full-name confirmation each have a plain and a /Zip form
        /// under their own area.
        /// </summary>
        public const string PhoneNumberVerification = "/v1.0/Kiosk/ClientVerification/PhoneNumberVerification";

        public const string PhoneNumberVerificationZip = "/v1.0/Kiosk/ClientVerification/PhoneNumberVerification/Zip";

        public const string ConfirmClientFullName = "/v1.0/Kiosk/ClientFullName/ConfirmClientFullName";

        public const string ConfirmClientFullNameZip = "/v1.0/Kiosk/ClientFullName/ConfirmClientFullName/Zip";

        public const string UpdateUsedCns = "/v1.0/Kiosk/ClientVerification/PhoneNumberVerification/UpdateUsedCns";

        /// <summary>
        /// Message poll routes share the Messages/MessagePoll prefix, and each Check constant maps
        /// to its own route.
        /// </summary>
        public const string CheckMonoPushResponse = "/v1.0/Kiosk/Messages/MessagePoll/CheckMonoPushResponse";

        public const string CheckTelriRenPushResponse = "/v1.0/Kiosk/Messages/MessagePoll/CheckTelriRenPushResponse";

        public const string CheckMelsaTiaPushResponse = "/v1.0/Kiosk/Messages/MessagePoll/CheckMelsaTiaPushResponse";

        public const string CheckBankPushResponse = "/v1.0/Kiosk/Messages/MessagePoll/CheckBankPushResponse";

        public const string CheckQrConfirmCashoutResponse = "/v1.0/Kiosk/Messages/MessagePoll/CheckQrConfirmCashoutResponse";

        public const string CheckTelegramIdentifcation = "/v1.0/Kiosk/Messages/MessagePoll/CheckTelegramIdentifcation";

        public const string SendServiceStatisticZip = "/v1.0/Kiosk/Event/ServiceStatistic/Zip";

        public const string SendKioskConfig = "/v1.0/Kiosk/Update/KioskConfig/SendKioskConfig";

        /// <summary>
        /// The payment sign key route has v1.0 and v2.0 Zip forms and no plain form.
        /// </summary>
        public const string SendPaymentSignKeyZip = "/v1.0/Kiosk/Command/PaymentSignKey/Zip";

        public const string SendPaymentSignKeyZipV2 = "/v2.0/Kiosk/Command/PaymentSignKey/Zip";

        /// <summary>
        /// The constant is FirewallRules but its path ends in GetFirewallRules. Likewise,
        /// SendKioskCommand points at a route ending in /Zip.
        /// </summary>
        public const string FirewallRules = "/v1.0/Kiosk/Update/Firewall/GetFirewallRules";

        public const string SendKioskCommand = "/v1.0/Kiosk/Update/SendKioskCommand/Zip";
        /// <summary>
        /// Payouts have their own Payout area rather than sitting under Payment like
        /// DeliveryPayment.
        /// </summary>
        public const string DeliveryPayout = "/v1.0/Kiosk/Payout/PayoutDelivery";
        public const string DeliveryPayoutZip = "/v1.0/Kiosk/Payout/PayoutDelivery/Zip";

        public const string GetEvaluationConfig = "/v1.0/Kiosk/Update/TerminalEvaluation/GetEvaluationConfig";
        public const string SendTerminalEvaluation = "/v1.0/Kiosk/Update/TerminalEvaluation/SendTerminalEvaluation";

        public const string SendReturnBillToHistory = "/v1.0/Kiosk/Update/SendReturnBillToHistory";
        public const string SendToDos = "/v1.0/Kiosk/KioskToDo/SendToDos";
        /// <summary>
        /// To-do routes live under Kiosk/KioskToDo. The return-bill route is under Update and the
        /// bill move route is under Bills.
        /// </summary>
        public const string GetKioskToDoItems = "/v1.0/Kiosk/KioskToDo/GetKioskToDoItems";

        public const string SendBillMoveHistory = "/v1.0/Kiosk/Bills/BillHitory/UpdateBillMoveHistory";

        public const string GetZalletiaImageInfo = "/v1.0/Kiosk/Images/ZalletiaImage/ZalletiaEmittersImages";
        public const string GetZalletiaImagesHashInfo = "/v1.0/Kiosk/Images/ZalletiaImage/ZalletiaEmittersList";

        public const string RefundPayment = "/v1.0/Kiosk/Payment/Refund/RefundPayment";
        public const string RefundPaymentSmsConfirm = "/v1.0/Kiosk/Payment/Refund/RefundPaymentSmsConfirm";


        /// <summary>
        /// Image routes sit under Kiosk/Images with one sub-path per image family. The QrNbu group
        /// offers all, single, multiple and hash-list lookups.
        /// </summary>
        public const string GetQrNbuAllImagesInfo = "/v1.0/Kiosk/Images/QrNbuImage/GetAllImagesInfo";
        public const string GetQrNbuImageInfo = "/v1.0/Kiosk/Images/QrNbuImage/GetImageInfo";
        public const string GetQrNbuImagesInfos = "/v1.0/Kiosk/Images/QrNbuImage/GetImagesInfos";
        public const string GetQrNbuHashImageInfoList = "/v1.0/Kiosk/Images/QrNbuImage/QrNbuHashImageInfoList";
        /// <summary>
        /// The path segment is PosValidate while the constants read ValidatePos; the Zip form adds
        /// /Zip.
        /// </summary>
        public const string ValidatePos = "/v1.0/Kiosk/Payment/PosValidate";
        public const string ValidatePosZip = "/v1.0/Kiosk/Payment/PosValidate/Zip";
    }
}
