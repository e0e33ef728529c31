/*
 * Persists terminal data in SQLite: server address lists, service-menu authorization events
 * (failed password attempts, locks and unlocks) kept in EVENT_LOG, and advertisements with their
 * display data and linked services. Every method runs its commands on the shared Connection, and
 * the address methods also serialize on _locker. Writes that replace a set of rows (addresses,
 * ads) run delete-then-insert inside one transaction, so readers see either the old set or the new
 * one. Event times are compared and stored in UTC and turned into local time on the way out. The
 * Ads property assembles ads from GetAllAds, GetAdsData and GetAdsServices, and UpdateAds raises
 * UpdatedAds once its transaction has been committed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;

using Interfaces;
using Interfaces.Authorizer;
using Interfaces.ClientService;
using Interfaces.DB;
using Interfaces.Event;

using Garvifen.BusinessObjects;
using Garvifen.Terminal.Modules.Helper;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer :
        IDBServerAddressManager,
        IDBAuthorizeManager,
        IDbAdManager,
        IDBBillsManager,
        IDBButtonsManager,
        IDBCashSnapshotManager,
        IDBServiceCardManager,
        IDBCassetteManager,
        IDBCertificates,
        IDBKioskDeviceManager,
        IDBDetailsManager,
        IDBEventManager,
        IExecuteQuery,
        IDBKioskData,
        IDBKioskLockManager,
        IDBLanguageManager,
        IDBPaymentMethodManager,
        IDBLogsManager,
        IDBMultimediaManager,
        IDBPaymentContext,
        IDBPaymentManager,
        IDBAdvertisementManager,
        IDBDispenserManager,
        IDBPayoutManager,
        IDBRequestCacheManager,
        IRestoreDatabasePassword,
        IDBServiceManager,
        IDBStatisticManager,
        IDBSurveyManager,
        IDBTerminalEvaluations,
        IDBToDos,
        IDBTrafficManager,
        IDBUiResourcesManager,
        IDBUserManager,
        ITerminalDbLayer,
        IDBManager,
        IInitializable,
        IDBTerminalDataProvider,
        IDBKioskEventManager,
        IDBSettingsConfig
    {

        private const string PepperSecretName = "ServiceCardPepper";

        /// <summary>
        /// Counts cassettes whose installation time is recorded but whose installation has not been
        /// marked as sent; 0 means nothing is pending.
        /// </summary>
        private const string InstalledCassetteCountQuery = "SELECT COUNT(1) as count FROM CASSETTES WHERE (time_installed_sent IS NULL AND time_installed IS NOT NULL) LIMIT 1";

        /// <summary>
        /// The LEFT JOIN keeps cassettes that have no partial encashment, so either an unsent
        /// cassette removal or an unsent partial-encashment removal makes the count non-zero. The
        /// count is of joined rows, so a cassette with two matching partial encashments adds two.
        /// </summary>
        private const string RemovedCassetteCountQuery = @"SELECT COUNT(1) as count FROM CASSETTES c
                                                          LEFT JOIN PARTIAL_ENCASHMENTS pe ON pe.cass_id = c.cass_id
                                                          WHERE (c.time_removed_sent IS NULL AND c.time_removed IS NOT NULL)
                                                                OR (pe.time_removed_sent IS NULL AND pe.time_removed IS NOT NULL)
                                                          LIMIT 1";

        /// <summary>
        /// Keyed by the integer value of an EventSource, and each entry lists event codes for that
        /// source; code 1500 appears under both sources.
        /// </summary>
        private static Dictionary<int, IEnumerable<int>> _doNotSaveEvents = new Dictionary<int, IEnumerable<int>>()
        {
            {
                (int)EventSource.EventCodeInsert,
                new[] {713, 1500}
            },
            {
                (int)EventSource.EventCodeCancel,
                new[] {714, 715, 1500}
            }
        };

        /// <summary>
        /// Возвращает данные по последнему событию соответствующему переданному источнику
        /// </summary>
        private const string GetLastEventByBySourceQueryString = @"SELECT event_id, bin_data FROM EVENT_LOG WHERE (event_src_id = @event_src_id) ORDER BY event_log_id DESC LIMIT 1";

        /// <summary>
        /// Возвращает данные по последнему событию произошедшему в рамках переданного источника.
        /// Если параметр event_id равен nil, то поиск осуществляется без учета значения event_id
        /// </summary>
        private const string GetLastEventQueryString = @"SELECT event_log_id, event_id, time_occured, time_sent, bin_data FROM EVENT_LOG WHERE (event_src_id = @event_src_id)AND (@event_id IS NULL OR event_id = @event_id)ORDER BY event_log_id DESC LIMIT 1";

        /// <summary>
        /// Static, so one value is shared by every instance of the class.
        /// </summary>
        private static INCPContext _ncpContext;

        private static Interfaces.Certificates.ICertificateManager _certificateManager;

        private static SettingsConfig.Settings _settings;

        /// <summary>
        /// Counts closed, unsent payments closed at least one minute before SQLite's UTC 'now'; a
        /// payment closed 30 seconds ago is not counted yet. This relies on time_closed being
        /// stored in a form that compares correctly with datetime().
        /// </summary>
        private const string NotSentPaymentsCountQuery = "SELECT COUNT(1) as count FROM PAYMENTS WHERE time_sent IS NULL AND time_closed IS NOT NULL AND time_closed <= datetime('now','-1 minutes')";

        /// <summary>
        /// Same as the query above but without the one-minute delay, so a payment closed a moment
        /// ago is counted as well.
        /// </summary>
        private const string AllNotSentPaymentsCountQuery = "SELECT COUNT(1) as count FROM PAYMENTS WHERE time_sent IS NULL AND time_closed IS NOT NULL";

        private const string NotSendPaymentNotificationCountQuery = "SELECT COUNT(1) as count FROM PAYMENT_NOTIFICATION WHERE time_sent IS NULL";

        /// <summary>
        /// Payout counterparts of the two payment queries: this one counts every closed, unsent
        /// payout, and the next one counts only those closed at least a minute ago.
        /// </summary>
        private const string AllNotSentPayoutsCountQuery = "SELECT COUNT(1) as count FROM PAYOUTS WHERE time_sent IS NULL AND time_closed IS NOT NULL";

        private const string NotSentPayoutsCountQuery = "SELECT COUNT(1) as count FROM PAYOUTS WHERE time_sent IS NULL AND time_closed IS NOT NULL AND time_closed <= datetime('now','-1 minutes')";

        private IServiceDictionary _serviceDictionary;

        private IDBKioskData kioskData;

        private int? _serviceSearchPriorityModeViaNfc = null;

        private bool? _clearUnusedServiceButtons = null;

        /// <summary>
        /// Page routes and service names held as constants.
        /// </summary>
        private const string CreditCardEntryPage = "CreditCard/CardNumberEnter";

        private const string IbanEntryPage = "BNK/UserEnter";

        private const string IbanTransferPage = "IbanTransfers/SendTransfer";

        private const string DefaultCardReplenishmentService = "DefaultCardReplenishment";

        private const string UniversalPaymentService = "UniversalPaymentService";

        private const string MoneyTranferCardRegistarationPage = "MoneyTransfers/CardRegistration";

        private string _connectionString;

        private string _standartConnectionString;

        /// <summary>
        /// Static, so every instance shares the same SQLite connection.
        /// </summary>
        private static SQLiteConnection _connection;

        private IDBEventManager _eventManager;

        private LocalStorage.StorageManager _storageManager;

        private SettingsConfig.SettingsManager _settingsManager;

        private readonly string _dirName;

        private readonly string _fullName;

        /// <summary>
        /// File name of the SQLite database.
        /// </summary>
        public const string FileName = "terminaldb.db";

        public const string ProjectName = "Dispatcher";

        public long AddressesCount
        {
            get
            {
                long id;

                // SQLite returns COUNT(*) as a 64-bit integer, so the scalar is unboxed as long;
                // an empty table gives 0.
                using (var command = new SQLiteCommand("SELECT COUNT(*) as count FROM ADDRESSES", Connection))
                    id = (long)command.ExecuteScalar();

                return id;
            }
        }

        /// <summary>
        /// Returns the addresses of one service type, reachable first and then by ascending
        /// priority. SQLite sorts NULL lowest, so under DESC an unknown reachability comes last.
        /// For example, rows (reachable 0, priority 1), (1, 5) and (NULL, 0) come back as (1,5),
        /// (0,1), (NULL,0).
        /// </summary>
        public Address[] GetAddressesList(ServiceTypes type)
        {
            var list = new List<Address>();
            // Serializes this read with the other address operations on the shared connection.
            lock (_locker)
            {
                using (var command = new SQLiteCommand("SELECT ROWID, name, uri, reachable, service_type, dns_identity, priority, connect_after FROM ADDRESSES WHERE service_type=@Type order by reachable desc, priority", Connection))
                {
                    command.Parameters.AddWithValue("@Type", (int)type);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // ROWID becomes Address.Id, which UpdateServerAddressState matches on
                            // and RefreshAddressesList writes back as ROWID.
                            var roridId = reader.SafeValue<long>("ROWID");
                            var name = reader.SafeValue<string>("name");
                            var uri = reader.SafeValue<string>("uri");
                            // Read as a nullable bool so a NULL column stays "unknown" and does
                            // not become false.
                            var reachable = reader.SafeValue<bool?>("reachable");
                            var serviceType = reader.SafeValue<ServiceTypes>("service_type");
                            var dnsIdentity = reader.SafeValue<string>("dns_identity");
                            var priority = reader.SafeValue<int>("priority");
                            var connectAfter = reader.SafeValue<int>("connect_after");
                            list.Add(new Address(roridId, name, uri, serviceType, reachable, dnsIdentity, priority, connectAfter));
                        }
                    }
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Writes only the reachable flag, matched by ROWID; an Id that is not in the table updates
        /// no rows and raises no error.
        /// </summary>
        public void UpdateServerAddressState(Address address)
        {
            lock (_locker)
            {
                using (var command = new SQLiteCommand("UPDATE ADDRESSES SET reachable = @Reachable WHERE ROWID == @Id", Connection))
                {
                    command.Parameters.AddWithValue("@Reachable", address.Reachable);
                    command.Parameters.AddWithValue("@Id", address.Id);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Replaces the whole ADDRESSES table with the given list in one transaction. An empty list
        /// leaves the table empty, and null throws before the database is touched. Because each Id
        /// is written as ROWID, ids from the caller stay valid for later UpdateServerAddressState
        /// calls, while a duplicate Id makes an insert fail.
        /// </summary>
        public void RefreshAddressesList(IList<Address> addresses)
        {
            if (addresses == null)
                throw new ArgumentNullException("addresses", "Не может быть пустым значением");
            lock (_locker)
            {
                using (var commit = Connection.BeginTransaction())
                using (var command = new SQLiteCommand("DELETE FROM ADDRESSES", Connection, commit))
                {
                    command.ExecuteNonQuery();
                    if (addresses.Count > 0)
                        foreach (var address in addresses)
                            using (
                                var statement = new SQLiteCommand("INSERT INTO ADDRESSES (ROWID, name, uri, reachable, service_type, dns_identity, priority, connect_after) VALUES (@ROWID, @name, @uri, @reachable, @service_type, @dns_identity, @priority, @connect_after)",
                                    Connection, commit))
                            {
                                statement.Parameters.AddWithValue("@ROWID", address.Id);
                                statement.Parameters.AddWithValue("@name", address.Name);
                                statement.Parameters.AddWithValue("@uri", address.Uri);
                                statement.Parameters.AddWithValue("@reachable", address.Reachable);
                                statement.Parameters.AddWithValue("@service_type", address.Type);
                                statement.Parameters.AddWithValue("@dns_identity", address.DnsIdentity);
                                statement.Parameters.AddWithValue("@priority", address.Priority);
                                statement.Parameters.AddWithValue("@connect_after", address.ConnectAfter);
                                statement.ExecuteNonQuery();
                            }
                    // The delete and the inserts become visible only through this commit. If an
                    // exception is thrown earlier, the transaction stays uncommitted, and
                    // disposing it rolls the table back to its previous contents.
                    commit.CheckAndCommit(true);
                }
            }
        }

        /// <summary>
        /// Возвращает число неудачных попыток авторизации с момента "точки отсчета"
        /// </summary>
        /// <param name="dateLookFrom"></param>
        /// <returns></returns>
        public int GetFailedAttempts(DateTime dateLookFrom)
        {
            // time_occured is compared in UTC, so the caller's time is converted first; a DateTime
            // of Unspecified kind is treated as local time.
            dateLookFrom = TimeZoneInfo.ConvertTimeToUtc(dateLookFrom);

            using (SQLiteCommand command = new SQLiteCommand(@"SELECT COUNT(event_log_id) FROM EVENT_LOG " +
                                                                  "WHERE (time_occured > @date_look_from) AND (event_id = @event_id)", Connection))
            {
                command.Parameters.Add("@event_id", DbType.Int32);
                command.Parameters["@event_id"].Value = EventCode.KSO_AUTH_LOCKER_MSG_PASSWORD;
                command.Parameters.Add("@date_look_from", DbType.DateTime);
                command.Parameters["@date_look_from"].Value = dateLookFrom;

                // COUNT comes back as Int64 and is narrowed here; no matching rows gives 0.
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Возвращает время последней неудачной попытки авторизации (Если нет совсем, то данные будут за последние 2 часа)
        /// </summary>
        /// <returns></returns>
        public DateTime GetLastFailedAuthorizeAttempt()
        {
            // Looks only at the last 120 minutes. MAX over no matching rows yields NULL, which is
            // why the DBNull check below ends in the exception.
            using (SQLiteCommand command = new SQLiteCommand(@"SELECT max(time_occured) FROM EVENT_LOG " +
                                                                  "WHERE (time_occured > datetime('now','-120 minutes')) AND (event_id = @event_id)", Connection))
            {
                command.Parameters.Add("@event_id", DbType.Int32);
                command.Parameters["@event_id"].Value = EventCode.KSO_AUTH_LOCKER_MSG_PASSWORD;
                object result = command.ExecuteScalar();

                if (result != null && result != DBNull.Value)
                {
                    // The stored UTC time is converted to local time for the caller.
                    return TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(command.ExecuteScalar()), TimeZoneInfo.Local);
                }
                else
                    throw new NullReferenceException("There is no any attempts for 2hrs period in database");
            }
        }

        /// <summary>
        /// Returns the newest lock event from the last 120 minutes, or null. An aggregate with no
        /// GROUP BY gives one row even when nothing matches, so HasRows is true and the NULL
        /// time_occured check is what detects "no lock". SQLite takes the bare bin_data column from
        /// the row that holds the MAX, so the number belongs to that newest event.
        /// </summary>
        public ILock GetLastLocker()
        {
            using (SQLiteCommand command = new SQLiteCommand(@"SELECT max(time_occured) as time_occured, bin_data FROM EVENT_LOG " +
                                                              "WHERE (time_occured > datetime('now','-120 minutes')) AND (event_id = @event_id)", Connection))
            {
                command.Parameters.Add("@event_id", DbType.Int32);
                command.Parameters["@event_id"].Value = EventCode.KSO_AUTH_LOCKER_MSG_LOCK_LAUNCH;

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();

                        if (reader.IsDBNull(reader.GetOrdinal("time_occured")))
                            return null;

                        DateTime time_occured = reader.GetDateTime(reader.GetOrdinal("time_occured"));
                        time_occured = TimeZoneInfo.ConvertTimeFromUtc(time_occured, TimeZoneInfo.Local);

                        if (reader.IsDBNull(reader.GetOrdinal("bin_data")))
                            return null;

                        // bin_data holds the lock number written as decimal text by CreateLock;
                        // text outside the Int16 range throws OverflowException.
                        int data = Convert.ToInt16(reader.GetString(reader.GetOrdinal("bin_data")));

                        return new AuthorizeLocker.ServiceMenuLocker(time_occured, Convert.ToInt16(data));
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Mirrors GetLastLocker for unlock events, but its window includes the boundary (&gt;=). A
        /// NULL bin_data gives a duration of 0 instead of null.
        /// </summary>
        public IUnlock GetLastUnlocker()
        {
            using (SQLiteCommand command = new SQLiteCommand(@"SELECT max(time_occured) as time_occured, bin_data FROM EVENT_LOG " +
                                                                  "WHERE (time_occured >= datetime('now','-120 minutes')) AND (event_id = @event_id)", Connection))
            {
                command.Parameters.Add("@event_id", DbType.Int32);
                command.Parameters["@event_id"].Value = EventCode.KSO_AUTH_LOCKER_MSG_UNLOCK;

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();

                        if (reader.IsDBNull(reader.GetOrdinal("time_occured")))
                            return null;

                        DateTime time_occured = TimeZoneInfo.ConvertTimeFromUtc(reader.GetDateTime(reader.GetOrdinal("time_occured")), TimeZoneInfo.Local);
                        int data = reader.IsDBNull(reader.GetOrdinal("bin_data")) ? 0 : Convert.ToInt16(reader.GetString(reader.GetOrdinal("bin_data")));

                        return new AuthorizeLocker.ServiceMenuUnlocker(time_occured, data);
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Shared writer for the authorization events. A null or empty binData is stored as NULL,
        /// which GetLastLocker then reports as null and GetLastUnlocker reads as duration 0.
        /// </summary>
        private void SaveEvent(EventSource eventSource, EventCode eventCode, string binData)
        {
            int source = Convert.ToInt32(eventSource);
            int code = Convert.ToInt32(eventCode);

            using (var cmd = new SQLiteCommand("INSERT INTO EVENT_LOG (event_src_id, event_id, bin_data) VALUES (@event_src_id, @event_id, @bin_data)", Connection))
            {
                cmd.Parameters.Add("@event_src_id", DbType.Int32);
                cmd.Parameters["@event_src_id"].Value = source;
                cmd.Parameters.Add("@event_id", DbType.Int32);
                cmd.Parameters["@event_id"].Value = code;
                cmd.Parameters.Add("@bin_data", DbType.String);
                cmd.Parameters["@bin_data"].Value = !string.IsNullOrEmpty(binData) ? binData : (object)DBNull.Value;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Records a failed password attempt, which GetFailedAttempts counts and
        /// GetLastFailedAuthorizeAttempt reads back.
        /// </summary>
        public void SaveAttempt(string binData)
        {
            SaveEvent(EventSource.MSG, EventCode.KSO_AUTH_LOCKER_MSG_PASSWORD, binData);
        }

        /// <summary>
        /// Stores the lock number as text that GetLastLocker parses back.
        /// </summary>
        public void CreateLock(int number)
        {
            SaveEvent(EventSource.MSG, EventCode.KSO_AUTH_LOCKER_MSG_LOCK_LAUNCH, number.ToString());
        }

        /// <summary>
        /// Stores the unlock duration as text that GetLastUnlocker parses back, or reads as 0 if it
        /// is missing.
        /// </summary>
        public void CreateUnlock(int duration)
        {
            SaveEvent(EventSource.MSG, EventCode.KSO_AUTH_LOCKER_MSG_UNLOCK, duration.ToString());
        }


        public List<Garvifen.BusinessObjects.Ad.TerminalAd> Ads
        {
            get
            {
                // An ad is kept only if it is active, now lies strictly between DateFrom and
                // DateTo, and it has showings left. An ad whose NumberOfShowing has been
                // decremented to 0 drops out here.
                var adsAvailable = GetAllAds().Where(x => x.IsActive && x.DateFrom < DateTime.Now && x.DateTo > DateTime.Now && x.NumberOfShowing > 0).ToList();
                var adsId = adsAvailable.Select(x => x.AdId).ToList();
                // Data and services are fetched in batches for all kept ids and grouped by AdId.
                // Looking up an id with no rows gives an empty sequence, so such an ad gets empty
                // lists and not null.
                var adsData = GetAdsData(adsId).ToLookup(x => x.AdId);
                var adsServices = GetAdsServices(adsId, false).ToLookup(x => x.AdId);
                // The call with true fills ExceptableServices, kept apart from the ordinary
                // services loaded just above.
                var exceptableAdsServices = GetAdsServices(adsId, true).ToLookup(x => x.AdId);
                adsAvailable.ForEach(ad =>
                {
                    ad.Data = adsData[ad.AdId].ToList();
                    ad.Services = adsServices[ad.AdId].Select(x => x.ServiceId).ToList();
                    ad.ExceptableServices = exceptableAdsServices[ad.AdId].Select(x => x.ServiceId).ToList();
                });

                return adsAvailable;
            }
        }
        
        public event EventHandler UpdatedAds;

        /// <summary>
        /// A null or empty list returns at once and does not raise UpdatedAds. Every given AdId is
        /// deleted first, and only active ads are inserted again, so passing an inactive ad removes
        /// it. For example, active ad 5 and inactive ad 7 delete both and reinsert only 5.
        /// </summary>
        public void UpdateAds(IList<Garvifen.BusinessObjects.Ad.TerminalAd> ads)
        {
            if (ads == null || !ads.Any())
                return;
            // The integer ids are joined into an IN list, for example "5,7".
            var adsIdString = String.Join(",", ads.Select(x => x.AdId.ToString()).ToArray());

            using (var transaction = Connection.BeginTransaction())
            {
                // Child rows in AdServices and AdData are deleted before their Ad rows, all in the
                // same transaction as the inserts.
                using (var command = new SQLiteCommand(@"DELETE FROM AdServices WHERE AdId IN (" + adsIdString + @");
                                                      DELETE FROM AdData WHERE AdId IN (" + adsIdString + @");
                                                      DELETE FROM Ad WHERE AdId IN (" + adsIdString + ");",
                    Connection, transaction))
                    command.ExecuteNonQuery();

                foreach (var ad in ads)
                {
                    if (!ad.IsActive)
                        continue;
                    using (var command = new SQLiteCommand(
                        "INSERT INTO Ad(AdId,DateFrom,DateTo,NumberOfShowing,IsActive,tags) VALUES(@AdId,@DateFrom,@DateTo,@NumberOfShowing,@IsActive,@tags)",
                        Connection, transaction))
                    {
                        command.Parameters.AddWithValue("@AdId", ad.AdId);
                        command.Parameters.AddWithValue("@DateFrom", ad.DateFrom);
                        command.Parameters.AddWithValue("@DateTo", ad.DateTo);
                        command.Parameters.AddWithValue("@NumberOfShowing", ad.NumberOfShowing);
                        command.Parameters.AddWithValue("@IsActive", ad.IsActive);
                        command.Parameters.AddWithValue("@tags", ad.Tags);
                        command.ExecuteNonQuery();
                    }

                    foreach (var data in ad.Data)
                    {
                        // The image is written in the same transaction before the AdData row that
                        // refers to its MultimediaId.
                        UpdateMultimedia(data.Image, transaction);
                        using (var command = new SQLiteCommand("INSERT INTO AdData(AdDataId,AdId,AdPlace,MultimediaId,AdActionType,AdActionParams,AdTime) VALUES(@AdDataId,@AdId,@AdPlace,@MultimediaId,@AdActionType,@AdActionParams,@AdTime)",
                            Connection, transaction))
                        {
                            command.Parameters.AddWithValue("@AdDataId", data.AdDataId);
                            command.Parameters.AddWithValue("@AdId", data.AdId);
                            command.Parameters.AddWithValue("@AdPlace", (int)data.AdPlace);
                            command.Parameters.AddWithValue("@MultimediaId", (int)data.Image.MultimediaId);
                            command.Parameters.AddWithValue("@AdActionType", (int)data.AdActionType);
                            // A null AdActionParams is stored as NULL.
                            command.Parameters.AddWithValue("@AdActionParams", (object)data.AdActionParams ?? DBNull.Value);
                            command.Parameters.AddWithValue("@AdTime", data.AdTime);
                            command.ExecuteNonQuery();
                        }

                    }

                    foreach (var service in ad.Services)
                    {
                        using (var command = new SQLiteCommand(
                            "INSERT INTO AdServices(AdId,ServiceId) VALUES(@AdId,@ServiceId)",
                            Connection, transaction))
                        {
                            command.Parameters.AddWithValue("@AdId", ad.AdId);
                            command.Parameters.AddWithValue("@ServiceId", service);
                            command.ExecuteNonQuery();
                        }
                    }

                    // Exceptable services go into the same AdServices table with is_exceptable set
                    // to true; the ordinary rows above leave that column at its default.
                    foreach (var service in ad.ExceptableServices)
                    {
                        using (var command = new SQLiteCommand(
                            "INSERT INTO AdServices(AdId,ServiceId, is_exceptable) VALUES(@AdId,@ServiceId, @is_exceptable)",
                            Connection, transaction))
                        {
                            command.Parameters.AddWithValue("@AdId", ad.AdId);
                            command.Parameters.AddWithValue("@ServiceId", service);
                            command.Parameters.AddWithValue("@is_exceptable", true);
                            command.ExecuteNonQuery();
                        }
                    }
                }

                // All deletions and insertions become visible together here, or not at all.
                transaction.CheckAndCommit(true);
            }
            // Raised with null event args after the commit, on the calling thread, so handlers
            // that reload Ads see the new rows.
            UpdatedAds?.Invoke(this, null);
        }

        /// <summary>
        /// Lowers the remaining showing count by one with no lower bound in SQL; Ads excludes an ad
        /// once the count reaches 0. An unknown id changes no rows.
        /// </summary>
        public void DecrementDisplayAmountOfAd(int adId)
        {
            using (var command = new SQLiteCommand("UPDATE Ad SET NumberOfShowing = NumberOfShowing - 1 WHERE AdId = @AdId", Connection))
            {
                command.Parameters.AddWithValue("@AdId", adId);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Keeps the ad rows but marks them all inactive, so Ads returns nothing until UpdateAds
        /// inserts active ads again.
        /// </summary>
        public void DeactivateAllAds()
        {
            using (var command = new SQLiteCommand("UPDATE Ad SET IsActive = 0", Connection))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads every ad row without filtering; the Ads property applies the activity, date and
        /// showing-count rules.
        /// </summary>
        private List<Garvifen.BusinessObjects.Ad.TerminalAd> GetAllAds()
        {
            var result = new List<Garvifen.BusinessObjects.Ad.TerminalAd>();
            using (var command = new SQLiteCommand(@"SELECT AdId
                       , DateFrom
                       , DateTo
                       , NumberOfShowing
                       , IsActive
                       , tags
                FROM     [Ad]", Connection))
            {
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var thisAd = new Garvifen.BusinessObjects.Ad.TerminalAd
                        {
                            AdId = reader.SafeValue<int>("AdId"),
                            DateFrom = reader.SafeValue<DateTime>("DateFrom"),
                            DateTo = reader.SafeValue<DateTime>("DateTo"),
                            NumberOfShowing = reader.SafeValue<long>("NumberOfShowing"),
                            IsActive = reader.SafeValue<bool>("IsActive"),
                            Tags = reader.SafeValue<string>("tags")
                        };
                        result.Add(thisAd);
                    }
                }
            }
            return result;
        }
    }
}
