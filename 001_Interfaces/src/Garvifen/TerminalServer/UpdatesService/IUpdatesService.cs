/*
 * Declares the duplex session contract a kiosk uses to stay in step with the server. It covers
 * time sync, version and cell reports, planned connects and a command queue. It also delivers
 * services, buttons, users, kiosk data, playlists, feeds, languages, surveys, firewall rules,
 * versions and UI resources. Uploads travel the other way, including logs, update progress, config
 * and bill histories. Many downloads come in pairs, one returning objects and one marked with a
 * DataArchiver attribute naming Zip or GZip, often returning a byte array. The server can call
 * back through IUpdatesServiceCallback.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Ad;
using Garvifen.BusinessObjects.Bigmir;
using Garvifen.BusinessObjects.Bills;
using Garvifen.BusinessObjects.Button;
using Garvifen.BusinessObjects.Certificates;
using Garvifen.BusinessObjects.Commands;
using Garvifen.BusinessObjects.Files;
using Garvifen.BusinessObjects.GenericPageProperties;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update;
using Garvifen.BusinessObjects.KioskApi.DataArchiver;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.Payouts;
using Garvifen.BusinessObjects.PlayList;
using Garvifen.BusinessObjects.Firewall;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.BusinessObjects.Survey;
using Garvifen.BusinessObjects.User;
using Garvifen.BusinessObjects.UiResources;
using Garvifen.BusinessObjects.СustomerRatings;

namespace Garvifen.TerminalServer.UpdatesService
{
    /// <summary>
    /// WCF requires operation names to be unique within a contract. The Name values, not the C#
    /// method names, therefore keep overloads such as the two GetServicesInfoHashZip methods apart
    /// on the wire.
    /// </summary>
    [ServiceContract(Name = "UpdatesService", SessionMode = SessionMode.Required,
        CallbackContract = typeof(IUpdatesServiceCallback))]
    public interface IUpdatesService : IDisposable
    {
        [OperationContract(Name = "SynchronizeTime")]
        DateTime SynchronizeTime();

        [OperationContract(Name = "UpdateSoftwareVersion")]
        void UpdateSoftwareVersion(string version);

        [OperationContract(Name = "UpdateCellData")]
        void UpdateCellData(string cellData);

        [OperationContract(Name = "DoPlannedConnect")]
        PlannedConnectResult DoPlannedConnect(PlannedConnectArgs args);

        /// <summary>
        /// GetCommandsCount, GetCommand and SetCommandStatus form a pull-style command queue.
        /// GetCommand takes no id, so the server alone chooses which KioskCommand comes back. That
        /// command object is then passed to SetCommandStatus to report its status.
        /// </summary>
        [OperationContract(Name = "GetCommandsCount")]
        int GetCommandsCount();

        [OperationContract(Name = "GetCommand")]
        KioskCommand GetCommand();

        [OperationContract(Name = "SetCommandStatus")]
        void SetCommandStatus(KioskCommand kioskCommand);

        /// <summary>
        /// The GZip DataArchiver attribute sits on the method, so it concerns the returned list
        /// rather than any input.
        /// </summary>
        [OperationContract(Name = "GetServicesInfo")]
        [DataArchiver(DataArchiver.Archiver.GZip)]
        List<ServiceInfo> GetServicesInfo();

        [OperationContract(Name = "GetButtonsInfo")]
        [DataArchiver(DataArchiver.Archiver.Zip)]
        List<ButtonInfo> GetButtonsInfo();

        [OperationContract(Name = "GetButtonsType")]
        List<ButtonType> GetButtonsType();

        [OperationContract(Name = "GetStatisticsTypes")]
        List<StatisticType> GetStatisticsTypes();

        [OperationContract(Name = "GetUsers")]
        List<User> GetUsers();

        [OperationContract(Name = "GetUsersZip")]
        [DataArchiver(DataArchiver.Archiver.Zip)]
        IEnumerable<User> GetUsersZip();

        /// <summary>
        /// A bare [DataArchiver] passes no archiver argument, leaving the choice to the attribute's
        /// own default.
        /// </summary>
        [OperationContract(Name = "GetKioskInfo")]
        [DataArchiver]
        Kiosk GetKioskInfo();

        [OperationContract(Name = "GetPlayList")]
        [DataArchiver(DataArchiver.Archiver.Zip)]
        List<PlayListItem> GetPlayList();

        [OperationContract(Name = "GetCurrencyRates")]
        List<BigmirCurrencyRate> GetCurrencyRates();

        [OperationContract(Name = "GetNews")]
        List<BigmirNews> GetNews();

        [OperationContract(Name = "GetWeather")]
        List<BigmirWeather> GetWeather();

        [OperationContract(Name = "GetSmtpClient")]
        SmtpSettings GetSmtpClient();

        [OperationContract(Name = "GetAddressTable")]
        List<Address> GetAddressTable();

        [OperationContract(Name = "GetServicesInfoItem")]
        [DataArchiver]
        ServiceInfo GetServicesInfoItem(int servId);

        /// <summary>
        /// Returns data for the same servId as GetServicesInfoItem. It comes back as a GZip-tagged
        /// byte array instead of a ServiceInfo tagged with the default archiver.
        /// </summary>
        [OperationContract(Name = "GetServicesInfoItemZip")]
        [DataArchiver(DataArchiver.Archiver.GZip)]
        byte[] GetServicesInfoItemZip(int servId);

        /// <summary>
        /// Three hash variants exist: a plain list, a GZip byte array, and a GZip byte array
        /// filtered by GetServicesInfoHashArgs under the wire name GetServicesInfoHashZipNew.
        /// </summary>
        [OperationContract(Name = "GetServicesInfoHash")]
        List<ServiceInfoHash> GetServicesInfoHash();

        [OperationContract(Name = "GetServicesInfoHashZip")]
        [DataArchiver(DataArchiver.Archiver.GZip)]
        byte[] GetServicesInfoHashZip();

        [OperationContract(Name = "GetServicesInfoHashZipNew")]
        [DataArchiver(DataArchiver.Archiver.GZip)]
        byte[] GetServicesInfoHashZip(GetServicesInfoHashArgs args);

        [OperationContract(Name = "GetLanguages")]
        List<ServicePageLangParam> GetLanguages();

        [OperationContract(Name = "GetLanguagesZip")]
        [DataArchiver(DataArchiver.Archiver.Zip)]
        byte[] GetLanguagesZip();

        /// <summary>
        /// Takes an offset, so languages can be fetched over several calls; the batch size is not
        /// fixed by this contract.
        /// </summary>
        [OperationContract(Name = "GetLanguagesBatchZip")]
        [DataArchiver(DataArchiver.Archiver.GZip)]
        byte[] GetLanguagesBatchZip(int offset);

        [OperationContract(Name = "GetKioskInfoList")]
        [DataArchiver]
        Dictionary<string, string> GetKioskInfoList();

        /// <summary>
        /// Returns the same dictionary type as GetKioskInfoList; only the DataArchiver argument
        /// differs, Zip instead of the default.
        /// </summary>
        [OperationContract(Name = "GetKioskInfoListZip")]
        [DataArchiver(DataArchiver.Archiver.Zip)]
        Dictionary<string, string> GetKioskInfoListZip();

        /// <summary>
        /// Takes a tokensHash string. The Zip variant below differs only in its DataArchiver
        /// argument.
        /// </summary>
        [OperationContract(Name = "GetVirtualTokensBinsListResponse")]
        [DataArchiver]
        GetVirtualTokensBinsListResponse GetVirtualTokensBinsListResponse(string tokensHash);

        [OperationContract(Name = "GetVirtualTokensBinsListResponseZip")]
        [DataArchiver(DataArchiver.Archiver.Zip)]
        GetVirtualTokensBinsListResponse GetVirtualTokensBinsListResponseZip(string tokensHash);

        [OperationContract(Name = "GetKioskMapZip")]
        [DataArchiver(DataArchiver.Archiver.Zip)]
        byte[] GetKioskMapZip();

        [OperationContract(Name = "GetAd")]
        TerminalAd GetAd(int id);

        [OperationContract(Name = "GetKioskListForSite")]
        [DataArchiver(DataArchiver.Archiver.GZip)]
        List<Kiosk> GetKioskListForSite(bool approxCoordinates);

        [OperationContract(Name = "GetSurveyQuestions")]
        [DataArchiver]
        List<SurveyQuestion> GetSurveyQuestions();

        [OperationContract(Name = "GetSurveyProfile")]
        [DataArchiver]
        List<SurveyProfiles> GetSurveyProfile();

        [OperationContract(Name = "GetSurveyProfileQuestions")]
        [DataArchiver]
        List<SurveyProfileQuestion> GetSurveyProfileQuestions();

        [OperationContract(Name = "GetBillAcceptInfos")]
        List<BillAcceptInfo> GetBillAcceptInfos();

        /// <summary>
        /// Same signature and wire name as ITerminalService.GenerateCertificate, declared again on
        /// this contract.
        /// </summary>
        [OperationContract(Name = "GenerateCertificate")]
        [DataArchiver(DataArchiver.Archiver.Zip)]
        byte[] GenerateCertificate(CertificateGenerationArgs args);

        [OperationContract(Name = "GetButtonInfo")]
        [DataArchiver]
        ButtonInfo GetButtonInfo(int buttonId);

        [OperationContract(Name = "GetButtonHashes")]
        [DataArchiver]
        IEnumerable<ButtonHash> GetButtonHashes();

        /// <summary>
        /// Carries a kiosk command id together with a file name and raw bytes. The bytes have no
        /// DataArchiver attribute.
        /// </summary>
        [OperationContract(Name = "SendLogs")]
        void SendLogs(int kioskCommandId, string fileName, byte[] fileData);

        /// <summary>
        /// Like the verification calls in IPaymentsService, this and GetPaymentMethods wrap their
        /// result in KioskApiResult&lt;T&gt;.
        /// </summary>
        [OperationContract(Name = "GetMultimedia")]
        KioskApiResult<GetMultimediaResponse> GetMultimedia();

        [OperationContract(Name = "GetPaymentMethods")]
        KioskApiResult<GetPaymentMethodsResponse> GetPaymentMethods(string posSerial);

        [OperationContract(Name = "GetDetailsDictionary")]
        IEnumerable<PaymentDetailsDictionaryInfo> GetDetailsDictionary();

        [OperationContract(Name = "GetBlacklistDetailsDictionary")]
        IEnumerable<string> GetBlacklistDetailsDictionary();

        [OperationContract(Name = "GetUiResources")]
        IEnumerable<UiResource> GetUiResources();

        [OperationContract(Name = "SendSoftwareUpdateProgress")]
        [DataArchiver]
        void SendSoftwareUpdateProgress(SoftwareUpdateProgress softwareUpdateProgress);

        [OperationContract(Name = "SendKioskConfig")]
        void SendKioskConfig(ConfigFile configFile);

        [OperationContract(Name = "GetFirewallRules")]
        List<FirewallRule> GetFirewallRules();

        [OperationContract(Name = "SendKioskCommand")]
        void SendKioskCommand(SendGenKioskCommandsArgs args);

        [OperationContract(Name = "GetEvaluationConfig")]
        List<EvaluationConfig> GetEvaluationConfig();

        /// <summary>
        /// Return history is sent as a list, while move history below is sent as a single DTO.
        /// </summary>
        [OperationContract(Name = "SendBillReturnHistory")]
        void SendBillReturnHistory(List<ReturnBillToHistory> returnBillToHistory);

        [OperationContract(Name = "SendBillMoveHistory")]
        void SendBillMoveHistory(BillMoveHistoryDTO billMoveHistory);

        /// <summary>
        /// The plain and Zip forms take the same softVersionTypeId and return the same response
        /// type; only the DataArchiver argument differs.
        /// </summary>
        [OperationContract(Name = "GetActualSoftVersionsListResponse")]
        [DataArchiver]
        GetActualSoftVersionsListResponse GetActualSoftVersionsListResponse(int softVersionTypeId);

        [OperationContract(Name = "GetActualSoftVersionsListResponseZip")]
        [DataArchiver(DataArchiver.Archiver.Zip)]
        GetActualSoftVersionsListResponse GetActualSoftVersionsListResponseZip(int softVersionTypeId);

        [OperationContract(Name = "GetKioskToInfoZip")]
        [DataArchiver(DataArchiver.Archiver.Zip)]
        KioskToInfo GetKioskToInfoZip();
    }
}
