using System.Collections.Generic;
using System.Data.SQLite;
using System.Security.Cryptography.X509Certificates;
using System;
using Garvifen.BusinessObjects.Ad;
using Garvifen.BusinessObjects.Bigmir;
using Garvifen.BusinessObjects.Bills;
using Garvifen.BusinessObjects.Certificates;
using Garvifen.BusinessObjects.Event;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.Media;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Payouts;
using Garvifen.BusinessObjects.PlayList;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.BusinessObjects.Survey;
using Garvifen.BusinessObjects.UiResources;
using Garvifen.BusinessObjects.User;
using Garvifen.BusinessObjects.СustomerRatings;
using Garvifen.BusinessObjects;
using Interfaces.Authorizer;
using Interfaces.ClientService.Data;
using Interfaces.ClientService;
using Interfaces.DB.Enums;
using Interfaces.DB;
using Interfaces.Device;
using Interfaces.Event;

namespace Garvifen.Terminal.Modules
{
    /// <summary>
    /// The database layer AppConfigurator hands out when the terminal has no certificate, so there
    /// is no key for the real database: it stores nothing, and every read gives the type's
    /// default (null, 0, false).
    /// </summary>
    internal class DummyTerminalDbLayer : ITerminalDbLayer
    {
        #region IDbAdManager

        /// <summary>
        /// Every member is implemented explicitly, so it is reachable only through an interface
        /// reference. Members with the same name in several interfaces (KioskDevices,
        /// LastOpenCassetteId, GetChildPayments) each get their own body. This read returns null,
        /// not an empty list.
        /// </summary>
        List<TerminalAd> IDbAdManager.Ads { get { return default(List<TerminalAd>); } }

        /// <summary>
        /// Empty accessors store no handler, so subscribers are never called and unsubscribing does
        /// nothing. BillAcceptInfosUtpdated behaves the same way.
        /// </summary>
        event EventHandler IDbAdManager.UpdatedAds { add { } remove { } }

        /// <summary>
        /// Writes are dropped and nothing is recorded, so a later read still returns the default,
        /// not what was passed in.
        /// </summary>
        void IDbAdManager.DeactivateAllAds()
        { }

        void IDbAdManager.DecrementDisplayAmountOfAd(int adId)
        { }

        void IDbAdManager.UpdateAds(IList<TerminalAd> ads)
        { }
        #endregion

        #region IDBAdvertisementManager

        /// <summary>
        /// The count is 0 while PlayListFiles returns null rather than an empty list.
        /// </summary>
        int IDBAdvertisementManager.PlayListFilesCount { get { return default(int); } }

        List<PlayListItem> IDBAdvertisementManager.PlayListFiles { get { return default(List<PlayListItem>); } }

        List<string> IDBAdvertisementManager.News { get { return default(List<string>); } }

        List<BigmirWeather> IDBAdvertisementManager.BigmirWeather { get { return default(List<BigmirWeather>); } }

        List<BigmirCurrencyRate> IDBAdvertisementManager.CurrencyRates { get { return default(List<BigmirCurrencyRate>); } }

        void IDBAdvertisementManager.UpdatePlayList(List<PlayListItem> playList)
        { }

        void IDBAdvertisementManager.UpdateNews(IList<BigmirNews> news)
        { }

        void IDBAdvertisementManager.UpdateBigmirWeather(List<BigmirWeather> weathers)
        { }

        void IDBAdvertisementManager.UpdateCurrencyRates(List<BigmirCurrencyRate> rates)
        { }
        #endregion

        #region IDBAuthorizeManager

        /// <summary>
        /// Returns 0 for any lookFrom, so no time window ever shows failed attempts.
        /// </summary>
        int IDBAuthorizeManager.GetFailedAttempts(DateTime lookFrom)
        { return default(int); }

        /// <summary>
        /// Null for both the last unlocker and the last locker, since CreateLock and CreateUnlock
        /// keep nothing.
        /// </summary>
        IUnlock IDBAuthorizeManager.GetLastUnlocker()
        { return default(IUnlock); }

        ILock IDBAuthorizeManager.GetLastLocker()
        { return default(ILock); }

        /// <summary>
        /// The attempt data is dropped, so GetFailedAttempts stays 0 however many attempts are
        /// saved.
        /// </summary>
        void IDBAuthorizeManager.SaveAttempt(string binData)
        { }

        void IDBAuthorizeManager.CreateLock(int number)
        { }

        void IDBAuthorizeManager.CreateUnlock(int duration)
        { }
        #endregion

        #region IDBBillsManager

        event EventHandler IDBBillsManager.BillAcceptInfosUtpdated { add { } remove { } }

        /// <summary>
        /// Null rather than an empty list, so callers that iterate the accepted bills need a null
        /// check.
        /// </summary>
        List<int> IDBBillsManager.GetAcceptedBills()
        { return default(List<int>); }

        void IDBBillsManager.DeleteReturnBillToHistory(DateTime dateTime)
        { }

        /// <summary>
        /// The routing map is null, not an empty dictionary.
        /// </summary>
        Dictionary<int, bool> IDBBillsManager.GetBanknoteRouting()
        { return default(Dictionary<int, bool>); }

        List<ReturnBillToHistory> IDBBillsManager.GetReturnBillToHistoryToSend()
        { return default(List<ReturnBillToHistory>); }

        void IDBBillsManager.MarkReturnBillAsSent(long returnBillId)
        { }

        void IDBBillsManager.MarkReturnBillAsSent(IEnumerable<long> returnBillId)
        { }

        int IDBBillsManager.UpdateBillAcceptInfos(List<BillAcceptInfo> infos)
        { return default(int); }

        void IDBBillsManager.AddReturnBillToHistory(long cassId, long? payId, int? denom, DateTime? returnedAt)
        { }

        /// <summary>
        /// False for every denomination, including 0 and negative values.
        /// </summary>
        bool IDBBillsManager.CanAcceptBill(decimal denomination)
        { return default(bool); }
        #endregion

        #region IDBButtonsManager

        void IDBButtonsManager.DeleteButton(int buttonId)
        { }

        List<ButtonHash> IDBButtonsManager.GetButtonHashes()
        { return default(List<ButtonHash>); }
        #endregion

        #region IDBCashSnapshotManager

        void IDBCashSnapshotManager.DeleteCashBalanceSnapshots(DateTime dateTime)
        { }

        void IDBCashSnapshotManager.AddCashBalanceSnapshot(Garvifen.BusinessObjects.CashBalance.CashBalanceSnapshot snapshot)
        { }

        void IDBCashSnapshotManager.AddCashBalanceSnapshotIfNotExists(Garvifen.BusinessObjects.CashBalance.CashBalanceSnapshot snapshot)
        { }

        List<Garvifen.BusinessObjects.CashBalance.CashBalanceSnapshot> IDBCashSnapshotManager.GetCashBalanceSnapshotsToSend()
        { return default(List<Garvifen.BusinessObjects.CashBalance.CashBalanceSnapshot>); }

        void IDBCashSnapshotManager.MarkCashBalanceSnapshotAsSent(long snapshotId)
        { }

        PayoutBillsInfo IDBCashSnapshotManager.GetLastPayoutInfo(long cassetteId)
        { return default(PayoutBillsInfo); }
        #endregion

        #region IDBCassetteManager

        long IDBCassetteManager.LastOpenCassetteId { get { return default(long); } }

        void IDBCassetteManager.DeleteSentCassettesForPeriod(DateTime dateTime)
        { }

        Cassette IDBCassetteManager.RemovedCassette { get { return default(Cassette); } }

        void IDBCassetteManager.MarkCassetteRemovedAsSent(long cassId)
        { }
        #endregion

        #region IDBCertificates

        /// <summary>
        /// The keys, serial and certificate are discarded, and GetPaymentSignCertificate never
        /// reads them back.
        /// </summary>
        void IDBCertificates.InsertSignCertificate(string privateKey, string publicKey, string serialNum, byte certType, X509Certificate2 certificate)
        { }

        /// <summary>
        /// Null for any certificate. The argument is never dereferenced, so passing null does not
        /// throw.
        /// </summary>
        PaymentSignCertificate IDBCertificates.GetPaymentSignCertificate(X509Certificate2 cert)
        { return default(PaymentSignCertificate); }

        void IDBCertificates.DeletePaymentSignCertificate(int paymentSignCertificateId)
        { }

        void IDBCertificates.DeleteAllPaymentSignCertificate()
        { }

        void IDBCertificates.MarkPaymentSignCertificateAsSent(int paymentSignCertificateId)
        { }
        #endregion

        #region IDBDetailsManager

        List<string> IDBDetailsManager.BlackListOfPaymentDetailsDefault { get { return default(List<string>); } }

        IEnumerable<string> IDBDetailsManager.GetBlacklistDetailsKeys()
        { return default(IEnumerable<string>); }

        /// <summary>
        /// IEnumerable arguments are never enumerated, so a deferred query passed in never runs and
        /// its side effects never happen. This holds for every IEnumerable parameter in this class.
        /// </summary>
        void IDBDetailsManager.UpadateDetailsDictionary(IEnumerable<PaymentDetailsDictionaryInfo> displayDetails)
        { }

        void IDBDetailsManager.UpdateBlacklistDetailsKeys(IEnumerable<string> keys)
        { }

        PaymentDetailsDictionaryInfo IDBDetailsManager.GetUidForDetailsKey(string key)
        { return default(PaymentDetailsDictionaryInfo); }
        #endregion

        #region IDBDispenserManager

        DispenserProduct IDBDispenserManager.GetCellProduct(int cell)
        { return default(DispenserProduct); }

        /// <summary>
        /// The result is null, not 0, for any value, so no product id is ever issued.
        /// </summary>
        int? IDBDispenserManager.AddProduct(int value)
        { return default(int?); }

        void IDBDispenserManager.UpdateDispenserCell(int cell, int productId)
        { }
        #endregion

        #region IDBEventManager

        List<EventLog> IDBEventManager.EventLogs { get { return default(List<EventLog>); } }

        KioskDevices IDBEventManager.KioskDevices { get { return default(KioskDevices); } }

        IList<KioskLosk> IDBEventManager.NotClosedKioskLocks { get { return default(IList<KioskLosk>); } }

        List<ServiceStatistic> IDBEventManager.ServiceStatisticsToSend { get { return default(List<ServiceStatistic>); } }

        List<KioskStatistics> IDBEventManager.StatisticsToSend { get { return default(List<KioskStatistics>); } }

        List<SurveyVoteData> IDBEventManager.SurveyVotes { get { return default(List<SurveyVoteData>); } }

        void IDBEventManager.AddToEventLog(EventSource eventSource, EventCode eventCode, string binData)
        { }

        EventLog IDBEventManager.GetLastEvent(EventSource eventSource, EventCode? eventCode)
        { return default(EventLog); }

        void IDBEventManager.AddToEventLogOnBackground(EventSource eventSource, EventCode eventCode, string binData)
        { }

        void IDBEventManager.AddToEventLogAndForceSend(EventSource eventSource, EventCode eventCode, string binData)
        { }

        void IDBEventManager.AddToEventLogSafe(EventSource eventSource, EventCode eventCode, string binData)
        { }

        KioskTraffic IDBEventManager.GetTrafficToSend(DateTime period)
        { return default(KioskTraffic); }

        void IDBEventManager.MarkEventLogsAsSent(string eventLogIds)
        { }

        void IDBEventManager.MarkKioskDeviceAsSent(int kioskDeviceId)
        { }

        void IDBEventManager.MarkKioskLockAsSent(long kioskLoskId)
        { }

        void IDBEventManager.MarkServiceStatisticsAsSend(List<ServiceStatistic> serviceStatistics)
        { }

        void IDBEventManager.MarkStatisticsAsSend(List<KioskStatistics> kStatistics)
        { }

        void IDBEventManager.MarkSurveyVotesAsSend(List<SurveyVoteData> surveyVoteDatas)
        { }

        void IDBEventManager.MarkTrafficAsSent(int kioskTrafficId)
        { }
        #endregion

        #region IDBKioskData

        bool IDBKioskData.CanBeEncashedWithoutCassette { get { return default(bool); } }

        string IDBKioskData.GetKioskProperty(string name)
        { return default(string); }

        /// <summary>
        /// The out parameter must be assigned before returning. It is set to null, so callers see
        /// no timestamp along with the null value.
        /// </summary>
        string IDBKioskData.GetKioskProperty(string name, out DateTime? timeStamp)
        { timeStamp = null; return default(string); }

        string IDBKioskData.GetKioskProperty(KioskPropertyKeys prop, out DateTime? timeStamp)
        { timeStamp = null; return default(string); }

        string IDBKioskData.GetKioskProperty(KioskPropertyKeys prop)
        { return default(string); }

        /// <summary>
        /// Returns false for every key and value, and nothing is kept. HasKey and GetKioskProperty
        /// still give false and null afterwards.
        /// </summary>
        bool IDBKioskData.UpdateKioskProperty(string key, string value, bool setTimeStamp)
        { return default(bool); }

        IDictionary<string, string> IDBKioskData.GetAllKioskProperties()
        { return default(IDictionary<string, string>); }

        bool IDBKioskData.HasKey(string key)
        { return default(bool); }

        void IDBKioskData.UpdateKioskProperties(IDictionary<string, string> properties)
        { }

        void IDBKioskData.UpdateKioskPropertyTimeStamp(string key)
        { }

        void IDBKioskData.UpdateKioskPropertyTimeStamp(KioskPropertyKeys prop)
        { }

        /// <summary>
        /// Reports 0 cleared rows because there is nothing to clear.
        /// </summary>
        int IDBKioskData.ClearSurveyProfiles()
        { return default(int); }

        int IDBKioskData.ClearSurveyQuestions()
        { return default(int); }

        void IDBKioskData.UpdateStatisticsTypes(List<StatisticType> info)
        { }

        void IDBKioskData.UpdateSurveyProfile(IEnumerable<SurveyProfiles> surveyProfiles, IEnumerable<SurveyQuestion> questions, IEnumerable<SurveyProfileQuestion> surveyProfileQuestions)
        { }

        void IDBKioskData.UpdateUsers(List<User> users)
        { }
        #endregion

        #region IDBKioskDeviceManager

        KioskDevices IDBKioskDeviceManager.KioskDevices { get { return default(KioskDevices); } }

        bool IDBKioskDeviceManager.HasError { get { return default(bool); } }

        /// <summary>
        /// Returns false for every device. Nothing is added, so GetLastSerial and
        /// GetKioskDevicesBySerial keep returning null.
        /// </summary>
        bool IDBKioskDeviceManager.AddToKioskDevices(DeviceType deviceType, string deviceModel, string deviceSerial, string deviceDescription, bool сheckLastNonEmptySerialNumber, string extraParams)
        { return default(bool); }

        /// <summary>
        /// The out parameter usedDevType must be assigned and gets 0. filterType is not read, so
        /// null is accepted.
        /// </summary>
        bool IDBKioskDeviceManager.AddToKioskDevices(DeviceType deviceType, string deviceModel, string deviceSerial, string deviceDescription, out int usedDevType, bool сheckLastNonEmptySerialNumber, string extraParams, DeviceType[] filterType)
        { usedDevType = default(int); return default(bool); }

        KioskDevices IDBKioskDeviceManager.GetKioskDevicesBySerial(int devType, string serial)
        { return default(KioskDevices); }

        string IDBKioskDeviceManager.GetLastSerial(DeviceType deviceType, bool getLastNonEmptyEerialNumber)
        { return default(string); }

        void IDBKioskDeviceManager.SetTimeRemove(DeviceType deviceType)
        { }

        void IDBKioskDeviceManager.UpdateLastInteractionTime(int kioskDevId, string serial)
        { }
        #endregion

        #region IDBKioskEventManager
        void IDBKioskEventManager.DeleteEventLogEntry(int eventLogId)
        { }

        void IDBKioskEventManager.DeleteEventLogEntry(DateTime dateTime)
        { }

        void IDBKioskEventManager.DeleteTraffic(int kioskTrafficId)
        { }

        void IDBKioskEventManager.DeleteTraffic(DateTime dateTime)
        { }

        #endregion

        #region IDBKioskLockManager

        int IDBKioskLockManager.CloseAllKioskLocks()
        { return default(int); }

        void IDBKioskLockManager.InsertKioskLock(long kioskLockId, int servId)
        { }

        void IDBKioskLockManager.MarkKioskLockNeedToClose(double kioskLoskId)
        { }
        #endregion

        #region IDBLanguageManager

        Dictionary<int, Dictionary<string, Dictionary<int, string>>> IDBLanguageManager.FillLanguageDictionary(int langId)
        { return default(Dictionary<int, Dictionary<string, Dictionary<int, string>>>); }

        int IDBLanguageManager.GetLanguageId(string name)
        { return default(int); }

        void IDBLanguageManager.UpdateLanguages(List<ServicePageLangParam> languages)
        { }
        #endregion

        #region IDBLogsManager

        void IDBLogsManager.DeleteLogsEntry(DateTime from)
        { }
        #endregion

        #region IDBMultimediaManager

        Multimedia IDBMultimediaManager.GetMultimedia(decimal id)
        { return default(Multimedia); }

        Multimedia IDBMultimediaManager.GetMultimedia(int id)
        { return default(Multimedia); }

        List<IMultimedia> IDBMultimediaManager.MultimediasForService(int servId)
        { return default(List<IMultimedia>); }

        void IDBMultimediaManager.UpdateMultimedia<T>(IEnumerable<T> multimedias)
        { }
        #endregion

        #region IDBPaymentContext

        /// <summary>
        /// LastCasetteId, LastOpenCassetteId and IDBCassetteManager.LastOpenCassetteId all give 0.
        /// </summary>
        long IDBPaymentContext.LastCasetteId { get { return default(long); } }

        Cassette IDBPaymentContext.LastOpenCassette { get { return default(Cassette); } }

        long IDBPaymentContext.LastOpenCassetteId { get { return default(long); } }

        Cassette IDBPaymentContext.LastRemovedCassette { get { return default(Cassette); } }

        /// <summary>
        /// The count is 0 and CashPaymentToSend returns null, whichever failed ids or payId are
        /// given.
        /// </summary>
        int IDBPaymentContext.CashPaymentCount { get { return default(int); } }

        Payment IDBPaymentContext.CashPaymentToSend(string[] failedPaymentsId)
        { return default(Payment); }

        Payment IDBPaymentContext.CashPaymentToSend(long payId)
        { return default(Payment); }

        void IDBPaymentContext.ChangePayment(long payId, int? statusCodeId, decimal cashAmount, decimal payAmount, decimal commissionAmount)
        { }

        void IDBPaymentContext.ChangePaymentTime(long payId, DateTime openTime, DateTime closeTime)
        { }

        int IDBPaymentContext.CloseAllPayments()
        { return default(int); }

        /// <summary>
        /// Returns 0 as the cassette id for any user, time and encashment kind. OpenCassette does
        /// the same, so every cassette id reported here is 0.
        /// </summary>
        long IDBPaymentContext.CloseCassette(int userId, DateTime dateTime, bool isPartialEncashment)
        { return default(long); }

        /// <summary>
        /// The transaction and service are left untouched. Nothing is committed, rolled back or
        /// disposed here, so the caller keeps ownership of the transaction.
        /// </summary>
        void IDBPaymentContext.ClosePayment(long payId, int? statusCodeId, string payDesc, DateTime? timeClose, SQLiteTransaction transaction, IClientService service)
        { }

        void IDBPaymentContext.ClosePayment(IClientService service, SQLiteTransaction transaction)
        { }

        IList<BillMoveHistory> IDBPaymentContext.GetBillsMoveHistory()
        { return default(IList<BillMoveHistory>); }

        IList<BillMoveHistory> IDBPaymentContext.GetBillsMoveHistoryToSend()
        { return default(IList<BillMoveHistory>); }

        List<BillsInfo> IDBPaymentContext.GetCassetteBillsInfo(long cassetteId, bool? includePayoutBills)
        { return default(List<BillsInfo>); }

        DateTime? IDBPaymentContext.GetCassetteRemovedTime(long cassetteId)
        { return default(DateTime?); }

        IList<Payment> IDBPaymentContext.GetChildPayments(long parentPayId, bool withMainPayment)
        { return default(IList<Payment>); }

        List<BillsInfo> IDBPaymentContext.GetLastCassetteBillsInfo(long cassetteId, bool? includePayoutBills)
        { return default(List<BillsInfo>); }

        DateTime? IDBPaymentContext.GetLastPartialEncashmentTime(long cassetteId)
        { return default(DateTime?); }

        Payment IDBPaymentContext.GetLastPayment()
        { return default(Payment); }

        Payment IDBPaymentContext.GetPayment(long payId)
        { return default(Payment); }

        List<Payment> IDBPaymentContext.GetPaymentsWithBrokenOpenTime()
        { return default(List<Payment>); }

        void IDBPaymentContext.InsertPaymentParam(long payId, string paramName, string paramValue)
        { }

        void IDBPaymentContext.MarkBillsMoveHistoryAsSend(IEnumerable<long> payoutBillsMoveHistoryIds)
        { }

        void IDBPaymentContext.MarkKioskLockAsSent(long kioskLoskId)
        { }

        Payment IDBPaymentContext.NcpToSend(string[] failedNcpsId) { return default(Payment); }

        Payment IDBPaymentContext.NcpToSend(long payId) { return default(Payment); }

        void IDBPaymentContext.MarkPaymentAsSent(long payId)
        { }

        /// <summary>
        /// Returns null even when a transaction is passed in, so the caller's transaction is not
        /// handed back. Code that chains the result into AddPaymentBill or ClosePayment passes null
        /// onward.
        /// </summary>
        SQLiteTransaction IDBPaymentContext.OpenPayment(IClientService service, long? parentPayId, SQLiteTransaction transaction)
        { return default(SQLiteTransaction); }

        void IDBPaymentContext.ToCarryOutPartialEncashment(int userId, DateTime dateTime)
        { }

        void IDBPaymentContext.UpdatePaymentProps(IClientService service, SQLiteTransaction transaction)
        { }

        /// <summary>
        /// Also returns null rather than the transaction given, for fake and real bills alike.
        /// </summary>
        SQLiteTransaction IDBPaymentContext.AddPaymentBill(SQLiteTransaction transaction, long payId, long? parentPayId, decimal denomination, decimal cashAmount, decimal payAmount, decimal commAmount, BillType billType, bool storedInPayout, int? unsuccessfulTries, bool fake)
        { return default(SQLiteTransaction); }

        void IDBPaymentContext.CreatePaymentNotification(PaymentNotification notification)
        { }

        long IDBPaymentContext.OpenCassette(int capacity, int kioskId)
        { return default(long); }
        #endregion

        #region IDBPaymentManager

        IList<Payment> IDBPaymentManager.GetChildPayments(long parentPayId, bool withMainPayment)
        { return default(IList<Payment>); }
        #endregion

        #region IDBPaymentMethodManager

        void IDBPaymentMethodManager.UpdatePosPaymentMethodId(int posPaymentMethodId) { }

        int IDBPaymentMethodManager.UpdatePaymentMethodTypes(IList<Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update.PaymentMethodType> paymentMethodTypes) { return default(int); }

        /// <summary>
        /// This is the one read that does not return the type default. It gives a new empty list on
        /// each call, so callers can enumerate without a null check, and items added to the list
        /// are not kept.
        /// </summary>
        IList<Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update.PaymentMethodType> IDBPaymentMethodManager.GetPaymentMethodTypes() { return new List<Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update.PaymentMethodType>(); }
        #endregion

        #region IDBPayoutManager

        int IDBPayoutManager.CloseAllPayouts()
        { return default(int); }

        void IDBPayoutManager.MarkPayoutAsSent(long payoutId)
        { }

        Payout IDBPayoutManager.PayoutToSend(string[] failedPayoutsId)
        { return default(Payout); }

        Payout IDBPayoutManager.PayoutToSend(long payoutId)
        { return default(Payout); }

        void IDBPayoutManager.AddBillToMoveHistory(decimal denom, int count, BillMoveType billMoveType)
        { }

        /// <summary>
        /// Returns null instead of the given transaction, as OpenPayout does.
        /// </summary>
        SQLiteTransaction IDBPayoutManager.AddPayoutBill(SQLiteTransaction transaction, long payoutId, decimal denomination, BillType billType)
        { return default(SQLiteTransaction); }

        void IDBPayoutManager.AddPayoutPproperties(long payoutId, Dictionary<string, string> paramDict, SQLiteTransaction transaction)
        { }

        void IDBPayoutManager.ChangePayout(long payoutId, int? statusCodeId, decimal payoutAmount, decimal dispensedAmount, int? ncpId)
        { }

        void IDBPayoutManager.ClosePayout(long payoutId, int? statusCodeId, SQLiteTransaction transaction)
        { }

        /// <summary>
        /// False for every denomination and bill type, so no banknote is ever marked as moved.
        /// </summary>
        bool IDBPayoutManager.MarkBanknoteAsMovedToStacker(decimal denomination, BillType billType)
        { return default(bool); }

        void IDBPayoutManager.MarkLastBanknoteAsStoredInPayout()
        { }

        SQLiteTransaction IDBPayoutManager.OpenPayout(IClientService service, SQLiteTransaction transaction)
        { return default(SQLiteTransaction); }

        void IDBPayoutManager.SetOpenTime(long payoutId)
        { }
        #endregion

        #region IDBRequestCacheManager

        void IDBRequestCacheManager.ClearCachedRequests()
        { }

        /// <summary>
        /// Null for every request, so the cache never hits. SaveCachedRequest keeps nothing to
        /// find.
        /// </summary>
        OutValidateArgs IDBRequestCacheManager.GetCachedRequest(InValidateArgs validateArgs)
        { return default(OutValidateArgs); }

        void IDBRequestCacheManager.SaveCachedRequest(InValidateArgs inValidateArgs, OutValidateArgs outValidateArgs)
        { }
        #endregion

        #region IDBServerAddressManager

        /// <summary>
        /// Returns a null array, not an empty one, for every service type.
        /// </summary>
        Address[] IDBServerAddressManager.GetAddressesList(ServiceTypes type)
        { return default(Address[]); }

        void IDBServerAddressManager.UpdateServerAddressState(Address address)
        { }

        void IDBServerAddressManager.RefreshAddressesList(IList<Address> addresses)
        { }
        #endregion

        #region IDBServiceCardManager

        User IDBServiceCardManager.GetServiceCardUser(int userId)
        { return default(User); }

        /// <summary>
        /// Null for every hash, so no service card is ever found.
        /// </summary>
        ServiceCardRecord IDBServiceCardManager.FindServiceCard(string cardHash)
        { return default(ServiceCardRecord); }

        void IDBServiceCardManager.SavePendingServiceCard(ServiceCardRecord card)
        { }

        void IDBServiceCardManager.ReplaceServiceCards(IList<ServiceCardRecord> cards)
        { }

        void IDBServiceCardManager.UpsertApprovedServiceCard(ServiceCardRecord card)
        { }

        void IDBServiceCardManager.DeleteExpiredPendingServiceCards(DateTime registeredBeforeUtc)
        { }

        IList<string> IDBServiceCardManager.GetApprovedServiceCardRegistrationIds()
        { return default(IList<string>); }

        /// <summary>
        /// keepCount is not checked, so 0 or negative values are accepted and do nothing.
        /// </summary>
        void IDBServiceCardManager.TrimServiceCardsOfUser(int userId, string exceptCardHash, int keepCount)
        { }

        /// <summary>
        /// The pepper is null. SetServiceCardPepper reports false and drops the value, so the
        /// pepper stays null.
        /// </summary>
        string IDBServiceCardManager.GetServiceCardPepper()
        { return default(string); }

        bool IDBServiceCardManager.SetServiceCardPepper(string pepperBase64)
        { return default(bool); }

        IList<ServiceCardRecord> IDBServiceCardManager.GetServiceCardsToSend()
        { return default(IList<ServiceCardRecord>); }

        void IDBServiceCardManager.MarkServiceCardSent(string cardHash, string registrationId)
        { }
        #endregion

        #region IDBServiceManager

        Dictionary<int, string> IDBServiceManager.ExistingServices { get { return default(Dictionary<int, string>); } }

        List<ServicesGroup> IDBServiceManager.Groups { get { return default(List<ServicesGroup>); } }

        bool IDBServiceManager.HasOfflineServices { get { return default(bool); } }

        List<int> IDBServiceManager.NotValidServicesList { get { return default(List<int>); } }

        IDictionary<int, IServiceParameter[]> IDBServiceManager.ServiceDataDictionary { get { return default(IDictionary<int, IServiceParameter[]>); } }

        ServiceInfo IDBServiceManager.GetServiceInfo(int serviceId)
        { return default(ServiceInfo); }

        ServiceInfo IDBServiceManager.ServiceByIdentity(string identityValue)
        { return default(ServiceInfo); }

        ServiceInfo IDBServiceManager.ServiceByCardBIN(string bin, int withoutPayMethod)
        { return default(ServiceInfo); }

        ServiceInfo IDBServiceManager.ServiceByCardNumberBIN(string cardNumber, int withoutPayMethod)
        { return default(ServiceInfo); }

        ButtonInfo IDBServiceManager.ButtonInfoToShow(int servId)
        { return default(ButtonInfo); }

        void IDBServiceManager.ClearUnusedData()
        { }

        bool IDBServiceManager.ContainsPaymentMethodsExcept(int paymentMethodId)
        { return default(bool); }

        void IDBServiceManager.DeleteServiceInfoById(int serviceId)
        { }

        ServiceInfo IDBServiceManager.GetArmyAssistanceService(int payMethodId, bool includePayoutService, bool isCart)
        { return default(ServiceInfo); }

        List<ServiceInfo> IDBServiceManager.GetBriefServiceInfoList(int buttonID, bool filterInvisible)
        { return default(List<ServiceInfo>); }

        ButtonInfo IDBServiceManager.GetButtonInfo(int idButton)
        { return default(ButtonInfo); }

        bool IDBServiceManager.GetIsEnabledButton(int buttonId, int withoutPayMethod)
        { return default(bool); }

        ServiceInfo IDBServiceManager.GetMoneyTranferCardRegistarationService()
        { return default(ServiceInfo); }

        ServiceInfo IDBServiceManager.GetServiceForGroupButton(bool enablePayoutService, int payMethodId)
        { return default(ServiceInfo); }

        List<ServiceInfo> IDBServiceManager.GetServiceForMainButton(IEnumerable<int> ServIds, int payMethodId, bool includePayoutService, bool isCart)
        { return default(List<ServiceInfo>); }

        /// <summary>
        /// The filter delegate is never invoked, so a null filter is accepted and any side effects
        /// in it never run.
        /// </summary>
        List<ServiceInfo> IDBServiceManager.GetServiceInfoTop(int pageSize, int newServicesCount, Func<int, bool, bool> filter, int payMethodId, int withoutPayMethodId, bool includePayoutService, bool enablePayoutService, bool isCart)
        { return default(List<ServiceInfo>); }

        List<ServiceInfo> IDBServiceManager.GetServicesForButton(int buttonId, int payMethodId, int withoutPayMethodId, bool includePayoutService, bool enablePayoutService, bool isCart)
        { return default(List<ServiceInfo>); }

        List<ServiceInfo> IDBServiceManager.GetServicesForGroup(int groupid, int payMethodId, int withoutPayMethodId, bool includePayoutService, bool enablePayoutService, bool isCart)
        { return default(List<ServiceInfo>); }

        IEnumerable<ServiceInfo> IDBServiceManager.GetServicesForTopButtons(int payMethodId, bool includePayoutService, bool isCart)
        { return default(IEnumerable<ServiceInfo>); }

        IEnumerable<int> IDBServiceManager.GetServicesInTechnicalBrake()
        { return default(IEnumerable<int>); }

        ServiceInfo IDBServiceManager.GetUniversalPaymentService()
        { return default(ServiceInfo); }

        ServiceInfo IDBServiceManager.IbanTransferService(int serviceId, int withoutPayMethod)
        { return default(ServiceInfo); }

        /// <summary>
        /// False for every service id.
        /// </summary>
        bool IDBServiceManager.IsOnlineValidated(int serviceId)
        { return default(bool); }

        int? IDBServiceManager.ParentButtonId(int buttonId)
        { return default(int?); }

        ServiceInfo IDBServiceManager.UniversalCreditCardService(int serviceId, int withoutPayMethod)
        { return default(ServiceInfo); }

        ServiceInfo IDBServiceManager.UniversalIbanService(int serviceId, int withoutPayMethod)
        { return default(ServiceInfo); }

        void IDBServiceManager.UpdateButtonsInfo(ButtonInfo btnInfo)
        { }

        void IDBServiceManager.UpdateServiceIntegrity(int servId, bool integrity)
        { }

        void IDBServiceManager.UpdateServicesInfo(List<ServiceInfo> info)
        { }

        void IDBServiceManager.UpdateServicesInfo(ServiceInfo serviceInfo, string serviceHash)
        { }

        void IDBServiceManager.UpdateServiceData(ServiceInfo serviceInfo, string serviceHash)
        { }

        IEnumerable<int> IDBServiceManager.GetButtonIdsLevelsUp(int buttonId)
        { return default(IEnumerable<int>); }

        void IDBServiceManager.UpdateServicesInTechnicalBrake(IEnumerable<ServiceTechnicalBreak> servicesTechnicalBreak)
        { }
        #endregion

        #region IDBSettingsConfig

        List<ConnectionSettingsConfig> IDBSettingsConfig.GetSettingsConfig { get { return default(List<ConnectionSettingsConfig>); } }

        /// <summary>
        /// Null for every parameter, whether asked by enum or by name. AddToKioskConfigSettings
        /// stores nothing for it to find.
        /// </summary>
        string IDBSettingsConfig.GetConfigValue(KioskConfigParameters parameter)
        { return default(string); }

        string IDBSettingsConfig.GetConfigValue(string parameterName)
        { return default(string); }

        void IDBSettingsConfig.AddToKioskConfigSettings(string settingName, string settingValue, int? userId)
        { }

        void IDBSettingsConfig.AddToKioskConfigSettings(KioskConfigParameters parameter, string settingValue, int? userId)
        { }

        void IDBSettingsConfig.MarkConfigSettingsAsSent(int id, DateTime sentTime)
        { }
        #endregion

        #region IDBStatisticManager

        void IDBStatisticManager.DeleteServiceStatistic(DateTime period)
        { }

        /// <summary>
        /// The StatisticType is null for any event args, and the args are not read.
        /// </summary>
        StatisticType IDBStatisticManager.GetStatisticType(StatisticEventArgs e) { return default(StatisticType); }

        KioskStatistics IDBStatisticManager.GetKioskStatistic(int statisticTypeId, int? objId, DateTime accountingTime) { return default(KioskStatistics); }

        void IDBStatisticManager.UpdateKioskStatistic(int kioskStatisticId, decimal addStatisticValue)
        { }

        void IDBStatisticManager.InsertKioskStatistic(KioskStatistics kioskStatistic)
        { }

        /// <summary>
        /// Returns 0 as the new statistic id. IncreaseNumberOfPayments ignores whatever ids are
        /// passed.
        /// </summary>
        int IDBStatisticManager.AddServiceStatistic(ServiceStatisticType transitionFrom, int servId, int? buttonId, int? servGroupId, bool isMultiContext) { return default(int); }

        void IDBStatisticManager.IncreaseNumberOfPayments(IEnumerable<int> serviceStatisticIds)
        { }
        #endregion

        #region IDBSurveyManager

        SurveyQuestion IDBSurveyManager.GetSurveyQuestion(int questionID)
        { return default(SurveyQuestion); }

        IEnumerable<SurveyQuestion> IDBSurveyManager.GetSurveyQuestions(int? userGroupProfileId)
        { return default(IEnumerable<SurveyQuestion>); }

        void IDBSurveyManager.SaveSurveyVote(SurveyVoteData answer)
        { }
        #endregion

        #region IDBTerminalDataProvider

        /// <summary>
        /// All counts in this region are 0, even where the matching getter elsewhere in this class
        /// returns null.
        /// </summary>
        long IDBTerminalDataProvider.AddressesCount { get { return default(long); } }

        int IDBTerminalDataProvider.BillAcceptInfosCuont { get { return default(int); } }

        int IDBTerminalDataProvider.BlacklistDetailsDictionaryCount { get { return default(int); } }

        int IDBTerminalDataProvider.DetailsDictionaryCount { get { return default(int); } }

        int IDBTerminalDataProvider.KioskPropertiesCount { get { return default(int); } }

        int IDBTerminalDataProvider.LanguagesCount { get { return default(int); } }

        int IDBTerminalDataProvider.PaymentMethodsCount { get { return default(int); } }

        int IDBTerminalDataProvider.PlayListFilesCount { get { return default(int); } }

        int IDBTerminalDataProvider.ServiceUsersCount { get { return default(int); } }

        int IDBTerminalDataProvider.ServicesCount { get { return default(int); } }

        int IDBTerminalDataProvider.SurveyQuestionCount { get { return default(int); } }
        #endregion

        #region IDBTerminalEvaluations

        void IDBTerminalEvaluations.DeleteRating(DateTime dateTime)
        { }

        List<TerminalEvaluation> IDBTerminalEvaluations.GetRatingToSent()
        { return default(List<TerminalEvaluation>); }

        void IDBTerminalEvaluations.MarkRatingAsSent(IEnumerable<int> ratingIds)
        { }

        void IDBTerminalEvaluations.UpdateEvaluationConfig(EvaluationConfig config)
        { }

        void IDBTerminalEvaluations.UpdateEvaluationConfig(List<EvaluationConfig> configs)
        { }

        List<TerminalEvaluationConfig> IDBTerminalEvaluations.GetCofigs()
        { return default(List<TerminalEvaluationConfig>); }

        /// <summary>
        /// The rating data is dropped, so GetRatingToSent stays null.
        /// </summary>
        void IDBTerminalEvaluations.AddRating(int ratingType, string data, string clientData)
        { }

        void IDBTerminalEvaluations.UpdateTerminalEvaluationCounter(TerminalEvaluationConfig evaluationConfig)
        { }

        void IDBTerminalEvaluations.ResetTerminalEvaluationCounter(TerminalEvaluationConfig evaluationConfig)
        { }
        #endregion

        #region IDBToDos

        List<long> IDBToDos.GetActiveKioskToDoIds()
        { return default(List<long>); }

        void IDBToDos.UpsertKioskToDo(Garvifen.BusinessObjects.KioskToDo.KioskToDoItem toDo)
        { }

        List<Garvifen.BusinessObjects.KioskToDo.ShortKioskToDoItem> IDBToDos.GetToDosToSend()
        { return default(List<Garvifen.BusinessObjects.KioskToDo.ShortKioskToDoItem>); }

        void IDBToDos.MarkKioskToDoAsSent(long toDoId)
        { }
        #endregion

        #region IDBTrafficManager

        /// <summary>
        /// Traffic is 0 for any period because UpdateTrafficByPeriod keeps nothing.
        /// </summary>
        int IDBTrafficManager.GetTrafficByPeriod(DateTime period)
        { return default(int); }

        void IDBTrafficManager.UpdateTrafficByPeriod(DateTime period, long value)
        { }
        #endregion

        #region IDBUiResourcesManager

        void IDBUiResourcesManager.ClearOverrideResources()
        { }

        IEnumerable<UiResource> IDBUiResourcesManager.GetOverrideResources()
        { return default(IEnumerable<UiResource>); }

        void IDBUiResourcesManager.UpdateOverrideResources(IEnumerable<UiResource> overrideResources)
        { }
        #endregion

        #region IDBUserManager

        int IDBUserManager.ServiceUsersCount { get { return default(int); } }

        /// <summary>
        /// Null for every login and hash, so no user is ever returned. The hash is not compared
        /// with anything.
        /// </summary>
        User IDBUserManager.GetUser(string login, string passwordMD5)
        { return default(User); }

        /// <summary>
        /// Null, not false, for any group, including a null group id.
        /// </summary>
        bool? IDBUserManager.IsOnlySurvey(int? userGroupId)
        { return default(bool?); }

        void IDBUserManager.UpdateNeedToSendEncashmentCheckToEmailByUserId(int userId, bool needTоSendEncashmentCheckToEmail)
        { }

        #endregion

        #region IExecuteQuery

        /// <summary>
        /// The query text is neither parsed nor run, and any string, including null, gives a null
        /// result.
        /// </summary>
        string IExecuteQuery.ExecuteSelectQuery(string queryString)
        { return default(string); }

        /// <summary>
        /// Reports 0 affected rows for any statement.
        /// </summary>
        int IExecuteQuery.ExecuteOtherQuery(string queryString)
        { return default(int); }
        #endregion
    }
}
