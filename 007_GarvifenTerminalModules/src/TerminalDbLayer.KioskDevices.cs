/*
 * Keeps a SQLite history of kiosk devices, dictionaries of payment detail keys and an event log
 * that drops repeated events. AddToKioskDevices appends a new KIOSK_DEVICES row whenever the
 * newest row for a device type no longer matches what the device reports. Rows with a NULL
 * time_sent form a send queue: the KioskDevices property returns the oldest such row and
 * MarkKioskDeviceAsSent stamps it, so callers must read, deliver and then mark. UpdateExtraParams
 * and SetTimeRemove clear time_sent again, which puts a changed row back in that queue. Most
 * writers serialise on the shared _locker and every command runs on the shared Connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

using Interfaces.Device;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Event;
using Interfaces.Exceptions;

using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.Terminal.Modules.Helper;
using Utilities.ExtensionHelpers;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer : ITerminalDbLayer
    {
        #region KioskDevices

        /// <summary>
        /// Returns true only when a row was inserted and that row differs in model, serial or
        /// description from the row it was compared with; usedDevType receives the type of the
        /// matched row, or deviceType when nothing matched. For example, if the newest printer row
        /// has the same model, serial and description but a time_removed stamp, and the flag is
        /// false, a fresh row is inserted yet the result is false. If nothing matches and all three
        /// inputs are empty, a row is also inserted while the result is false, because the empty
        /// defaults compare equal.
        /// </summary>
        public bool AddToKioskDevices(
            DeviceType deviceType,
            string deviceModel,
            string deviceSerial,
            string deviceDescription,
            out int usedDevType,
            bool сheckLastNonEmptySerialNumber = false,
            string extraParams = null,
            params DeviceType[] filterType)
        {
            // The read and the insert must run as one step, or two concurrent callers could both
            // see no match and insert duplicate rows.
            lock (_locker) {
                // Null inputs become empty strings so that the comparisons with stored values
                // below and the inserted values never involve NULL.
                if (deviceModel == null) {
                    deviceModel = String.Empty;
                }

                if (deviceSerial == null) {
                    deviceSerial = String.Empty;
                }

                if (deviceDescription == null) {
                    deviceDescription = String.Empty;
                }

                if (extraParams == null) {
                    extraParams = String.Empty;
                }

                // The NOT EXISTS check runs over every row of the same type, so only the newest
                // row per type in filterType (or deviceType when filterType is empty) can come
                // back. With the flag set, that newest row
                // must also have a non-empty serial; if the newest row's serial is empty, nothing
                // is read at all.
                string getQuery =
                    "SELECT kiosk_dev_id, dev_type_id, dev_model, dev_serial, dev_description, time_removed, extra_params" +
                    "\n FROM KIOSK_DEVICES AS kd1" +
                    "\n WHERE dev_type_id IN (" + (filterType.Length > 0
                        ? String.Join(", ", filterType.Select(x => ((int) x) + "").ToArray())
                        : "@dev_type_id") + ")" +
                    "\n " + (сheckLastNonEmptySerialNumber
                        ? "AND IFNULL(LENGTH(dev_serial), 0) != 0"
                        : String.Empty) +
                    "\n AND NOT EXISTS (" +
                    "\n   SELECT 1" +
                    "\n   FROM KIOSK_DEVICES AS kd2" +
                    "\n   WHERE kd2.dev_type_id = kd1.dev_type_id" +
                    "\n     AND kd2.kiosk_dev_id > kd1.kiosk_dev_id" +
                    "\n );";

                // When no row matches, these defaults stay in place, and the empty strings feed
                // directly into isEqual below.
                long id = 0;
                bool isDevicesExist = false;
                string oldModelInDb = String.Empty;
                string oldSerialInDb = String.Empty;
                string oldDescriptionInDb = String.Empty;
                string oldExtraParams = String.Empty;
                // Starts as the requested type and is replaced by the matched row's type, which
                // differs only when filterType lists several types.
                int actualDevType = Convert.ToInt32(deviceType);
                DateTime? timeRemovedInDb = null;

                using (SQLiteCommand getCommand = new SQLiteCommand( getQuery, Connection)) {
                    // The bound value only takes part in the query when filterType is empty,
                    // because otherwise the IN list is written out literally.
                    getCommand.Parameters.Add("@dev_type_id", DbType.Int32);
                    getCommand.Parameters["@dev_type_id"].Value = actualDevType;

                    using (var reader = getCommand.ExecuteReader()) {
                        if (reader.HasRows) {
                            // The reader yields at most one newest row per type; the first one
                            // whose model and serial both equal the input wins, and the loop stops
                            // there.
                            while (reader.Read()) {
                                if (deviceModel == reader.GetString(reader.GetOrdinal("dev_model")) &&
                                    deviceSerial == reader.GetString(reader.GetOrdinal("dev_serial"))) {
                                    isDevicesExist = true;
                                    id = reader.SafeValue<long>("kiosk_dev_id");
                                    oldModelInDb = reader.GetString(reader.GetOrdinal("dev_model"));
                                    oldSerialInDb = reader.GetString(reader.GetOrdinal("dev_serial"));
                                    oldDescriptionInDb = reader.GetString(reader.GetOrdinal("dev_description"));
                                    timeRemovedInDb = reader.SafeValue<DateTime?>("time_removed");
                                    actualDevType = reader.SafeValue<int>("dev_type_id");
                                    oldExtraParams = reader.SafeValue<string>("extra_params");
                                    break;
                                }
                            }
                        }
                    }
                }

                // A match already has equal model and serial, so in effect a row is inserted when
                // nothing matched, when the description changed, or when the matched row carries a
                // removal stamp and the non-empty-serial mode is off.
                bool isAdded = !isDevicesExist 
                    || oldModelInDb != deviceModel 
                    || oldSerialInDb != deviceSerial 
                    || oldDescriptionInDb != deviceDescription
                    || (timeRemovedInDb.HasValue && !сheckLastNonEmptySerialNumber);

                // Compares against the matched row or, when there was no match, against empty
                // strings; e.g. with no match and inputs "M1", "S1", "" this is false, so the
                // insert is reported as true.
                bool isEqual = oldSerialInDb == deviceSerial && oldModelInDb == deviceModel && oldDescriptionInDb == deviceDescription ;

                if (isAdded) {
                    // The insert never writes time_sent, so the new row joins the send queue read
                    // by the KioskDevices property.
                    using (SQLiteCommand command = new SQLiteCommand( "INSERT INTO " +
                                                                      "KIOSK_DEVICES" +
                                                                      " (dev_type_id, dev_model, dev_serial, dev_description, extra_params)" +
                                                                      " VALUES " +
                                                                      "(@dev_type_id, @dev_model, @dev_serial, @dev_description, @extra_params)", Connection)) {
                        command.Parameters.Add("@dev_type_id", DbType.Int32);
                        command.Parameters["@dev_type_id"].Value = actualDevType;
                        command.Parameters.Add("@dev_model", DbType.String);
                        command.Parameters["@dev_model"].Value = deviceModel;
                        command.Parameters.Add("@dev_serial", DbType.String);
                        command.Parameters["@dev_serial"].Value = deviceSerial;
                        command.Parameters.Add("@dev_description", DbType.String);
                        command.Parameters["@dev_description"].Value = deviceDescription;
                        command.Parameters.Add("@extra_params", DbType.String);
                        command.Parameters["@extra_params"].Value = extraParams;

                        command.ExecuteNonQuery();
                    }
                }
                else {
                    // When no new row is needed, a change in extra parameters alone is written in
                    // place onto the matched row instead.
                    if (oldExtraParams != extraParams) {
                        UpdateExtraParams(id, extraParams);
                    }
                }

                usedDevType = actualDevType;
                return isAdded && !isEqual;
            }
        }

        /// <summary>
        /// Clearing time_sent along with the new parameters makes the row come back from the
        /// KioskDevices property, so the change is delivered again. The method takes no lock itself
        /// and is called from inside AddToKioskDevices, which already holds _locker.
        /// </summary>
        private void UpdateExtraParams(long kioskDevId, string extraParams) {
            using (var command = new SQLiteCommand(
                @"UPDATE KIOSK_DEVICES
SET extra_params = @extra_params,
   time_sent = NULL 
WHERE kiosk_dev_id = @kiosk_dev_id", Connection)) {

                command.Parameters.Add("@kiosk_dev_id", DbType.Int64).Value = kioskDevId;
                // A null value is stored as an empty string, matching how AddToKioskDevices stores
                // extra parameters.
                command.Parameters.Add("@extra_params", DbType.String).Value = extraParams ?? String.Empty;

                command.ExecuteNonQuery();
            } 
        }


        /// <summary>
        /// Returns the unsent row with the lowest id, or null when every row has been sent. The
        /// same row keeps coming back until MarkKioskDeviceAsSent is called with its id, so the
        /// queue drains oldest first.
        /// </summary>
        public KioskDevices KioskDevices {
            get {
                KioskDevices retVal = null;

                using (SQLiteCommand command = new SQLiteCommand( "SELECT * FROM KIOSK_DEVICES" +
                                                                  " WHERE (time_sent IS NULL)" +
                                                                  " ORDER BY kiosk_dev_id ASC LIMIT 1", Connection)) {
                    using (var reader = command.ExecuteReader()) {
                        if (reader.HasRows) {
                            reader.Read();

                            retVal = new KioskDevices {
                                KioskDeviceID = reader.SafeValue<int>("kiosk_dev_id"),
                                DeviceTypeID = reader.SafeValue<int>("dev_type_id"),
                                DeviceModel = reader.SafeValue<string>("dev_model"),
                                DeviceSerial = reader.SafeValue<string>("dev_serial"),
                                DeviceDescription = reader.SafeValue<string>("dev_description"),
                                TimeInstalled = reader.SafeValue<DateTime>("time_installed"),
                                LastInteractionTime = reader.SafeValue<DateTime?>("last_interaction_time"),
                                TimeRemoved = reader.SafeValue<DateTime?>("time_removed"),
                                ExtraParams = reader.SafeValue<string>("extra_params")
                            };
                        }
                    }
                }

                // Null here means the send queue is empty.
                return retVal;
            }
        }

        /// <summary>
        /// Stamps the row with the current SQLite time, removing it from the queue read by the
        /// KioskDevices property; an id that matches no row changes nothing.
        /// </summary>
        public void MarkKioskDeviceAsSent(int kioskDeviceId) {
            lock (_locker) {
                using (SQLiteCommand command = new SQLiteCommand(
                    "UPDATE KIOSK_DEVICES SET time_sent = CURRENT_TIMESTAMP WHERE (kiosk_dev_id = @kiosk_dev_id)",
                    Connection)) {
                    command.Parameters.Add("@kiosk_dev_id", DbType.Int32);
                    command.Parameters["@kiosk_dev_id"].Value = kioskDeviceId;

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the newest row holding this type and serial, or null when there is none; earlier
        /// rows with the same serial are ignored because of the descending order and LIMIT 1.
        /// </summary>
        public KioskDevices GetKioskDevicesBySerial(int devType, string serial) {
            KioskDevices retVal = null;
            using (SQLiteCommand command = new SQLiteCommand( "SELECT * FROM KIOSK_DEVICES" +
                                                              " WHERE dev_type_id = @dev_type_id AND dev_serial = @dev_serial" +
                                                              " ORDER BY kiosk_dev_id DESC LIMIT 1", Connection)) {
                command.Parameters.Add("@dev_type_id", DbType.Int32);
                command.Parameters["@dev_type_id"].Value = devType;
                command.Parameters.Add("@dev_serial", DbType.String);
                command.Parameters["@dev_serial"].Value = serial;

                using (var reader = command.ExecuteReader()) {
                    if (reader.HasRows) {
                        reader.Read();

                        retVal = new KioskDevices {
                            KioskDeviceID = reader.SafeValue<int>("kiosk_dev_id"),
                            DeviceTypeID = reader.SafeValue<int>("dev_type_id"),
                            DeviceModel = reader.GetString(reader.GetOrdinal("dev_model")),
                            DeviceSerial = reader.GetString(reader.GetOrdinal("dev_serial")),
                            DeviceDescription = reader.GetString(reader.GetOrdinal("dev_description")),
                            TimeInstalled = reader.GetDateTime(reader.GetOrdinal("time_installed")),
                            LastInteractionTime = reader.SafeValue<DateTime?>("last_interaction_time"),
                            TimeRemoved = reader.SafeValue<DateTime?>("time_removed"),
                            ExtraParams = reader.GetString(reader.GetOrdinal("extra_params"))
                        };
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Records that the device was just used and clears any removal stamp, so AddToKioskDevices
        /// no longer sees that row as removed. Nothing changes unless both the id and the serial
        /// match the same row.
        /// </summary>
        public void UpdateLastInteractionTime(int kioskDevId, string serial) {
            lock (_locker) {
                using (SQLiteCommand command =
                    new SQLiteCommand(
                        "UPDATE KIOSK_DEVICES SET last_interaction_time = CURRENT_TIMESTAMP, time_removed = NULL" +
                        " WHERE (kiosk_dev_id = @kiosk_dev_id" +
                        "      AND dev_serial = @dev_serial)", Connection)) {
                    command.Parameters.Add("@kiosk_dev_id", DbType.String);
                    command.Parameters["@kiosk_dev_id"].Value = kioskDevId;
                    command.Parameters.Add("@dev_serial", DbType.String);
                    command.Parameters["@dev_serial"].Value = serial;

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Stamps the newest row of the given type as removed, but only if that row was already
        /// sent and is not yet removed. Clearing time_sent at the same time puts the row back in
        /// the send queue, so the removal itself gets delivered.
        /// </summary>
        public void SetTimeRemove(DeviceType deviceType) {
            String query = "SELECT kiosk_dev_id, dev_type_id, dev_model, dev_serial, dev_description, time_sent, time_removed FROM KIOSK_DEVICES " +
                String.Format("WHERE dev_type_id = {0} ORDER BY kiosk_dev_id DESC LIMIT 1", (int) deviceType);

            // Stays 0 when no row exists for the type, which skips the update below.
            int id = 0;
            DateTime? timeSent = null;
            DateTime? timeRemoved = null;

            using (SQLiteCommand command = new SQLiteCommand(query, Connection)) {
                using (var reader = command.ExecuteReader()) {
                    if (reader.HasRows) {
                        reader.Read();

                        id = reader.GetInt32(reader.GetOrdinal("kiosk_dev_id"));
                        reader.GetInt32(reader.GetOrdinal("dev_type_id"));
                        reader.GetString(reader.GetOrdinal("dev_model"));
                        reader.GetString(reader.GetOrdinal("dev_serial"));
                        reader.GetString(reader.GetOrdinal("dev_description"));
                        timeSent = reader.SafeValue<DateTime?>("time_sent");
                        timeRemoved = reader.SafeValue<DateTime?>("time_removed");
                    }
                }
            }

            // Example: a row with time_sent set and time_removed NULL is stamped; a row still
            // waiting to be sent, or one already removed, is left alone.
            if (id != 0 && !timeRemoved.HasValue && timeSent.HasValue) {
                using (SQLiteCommand command = new SQLiteCommand(
                    "UPDATE KIOSK_DEVICES SET time_removed = CURRENT_TIMESTAMP, time_sent = NULL" +
                    " WHERE (kiosk_dev_id = @kiosk_dev_id AND time_sent IS NOT NULL)",
                    Connection)) {

                    command.Parameters.Add("@kiosk_dev_id", DbType.Int32);
                    command.Parameters["@kiosk_dev_id"].Value = id;

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the serial of the newest row for the type, or an empty string when the type has
        /// no rows. With the flag set, rows whose serial is NULL or empty are skipped, so an older
        /// non-empty serial is returned instead.
        /// </summary>
        public string GetLastSerial(DeviceType deviceType, bool getLastNonEmptyEerialNumber = false) {
            string devSerial = string.Empty;

            string query = "SELECT dev_serial FROM KIOSK_DEVICES WHERE (dev_type_id = @dev_type_id) " +
                (getLastNonEmptyEerialNumber ? "AND IFNULL(LENGTH(dev_serial), 0) != 0" : string.Empty) +
                           " ORDER BY kiosk_dev_id DESC LIMIT 1";

            using (SQLiteCommand command = new SQLiteCommand(query, Connection)) {
                command.Parameters.Add("@dev_type_id", DbType.Int32);
                command.Parameters["@dev_type_id"].Value = (int)deviceType;

                using (var reader = command.ExecuteReader()) {
                    if (reader.HasRows) {
                        reader.Read();

                        devSerial = reader.GetString(reader.GetOrdinal("dev_serial"));
                    }
                }
            }

            return devSerial;
        }

        /// <summary>
        /// Stamps every row that has been sent and is not yet removed. Unlike SetTimeRemove it
        /// leaves time_sent set, so these rows are not put back in the send queue.
        /// </summary>
        public void MarkAllAsRemoved() {
            ExecuteWithExceptionHandler(() => {
                using (SQLiteCommand command = new SQLiteCommand(
                    "UPDATE KIOSK_DEVICES SET time_removed = CURRENT_TIMESTAMP" +
                    " WHERE (time_removed IS NULL" +
                    " AND time_sent IS NOT NULL)",
                    Connection)) {
                    command.ExecuteNonQuery();
                }
            });
        }
        #endregion KioskDevices

        #region DetailsDictionary

        /// <summary>
        /// Reports the row count minus the number of records added during migration, with errors
        /// logged and reported as 0.
        /// </summary>
        public int DetailsDictionaryCount {
            get {
                try {
                    using (var command =
                        new SQLiteCommand("SELECT COUNT(*) as Count FROM DETAILS_DICTIONARY", Connection)) {
                        var preRetVal = command.ExecuteScalar().SafeObjValue<int?>();
                        // A NULL scalar counts as 0 before the migration records are subtracted.
                        var retVal = (preRetVal ?? 0) - _detailsDictionaryCountOfAddedRecordsInMigration;

                        // When the difference is 0 or more, it is returned as is; when it is
                        // negative, the second argument equals the raw count and wins. For
                        // example, with 5 migration records, 12 rows give 7, while 3 rows give -2
                        // and so return 3.
                        return Math.Max(retVal, (retVal < 0) ? (retVal + _detailsDictionaryCountOfAddedRecordsInMigration) : 0);
                    }
                } catch (Exception ex) {
                    Logger.Error(ex.Message, ex);
                    return 0;
                }
            }
        }

        /// <summary>
        /// Returns the number of blacklisted detail keys, with a NULL result or any error reported
        /// as 0.
        /// </summary>
        public int BlacklistDetailsDictionaryCount {
            get {
                try {
                    using (var command =
                        new SQLiteCommand("SELECT COUNT(*) as Count FROM BLACKLIST_DETAILS_DICTIONARY", Connection)) {
                        var retVal = command.ExecuteScalar().SafeObjValue<int?>();
                        return retVal ?? 0;
                    }
                } catch (Exception ex) {
                    Logger.Error(ex.Message, ex);
                    return 0;
                }
            }
        }

        /// <summary>
        /// Each read builds a new list, so a caller can change the returned list without affecting
        /// later reads.
        /// </summary>
        public List<string> BlackListOfPaymentDetailsDefault {
            get {
                return new List<string> {
                    ValidationDataKey.PaySum,
                    "nfc_used",
                    "is_token_card",
                    "token_requestor",
                    "card_reader_token_value",
                    "card_reader_valid_till_value",
                    "card_reader_value",
                    "serial_number",
                    "used_ivr_code_enter",
                    "use_ivr_code_enter",
                    "use_last_digits_of_сalling_number_enter",
                    "call_number_of_attempts",
                    "next_request_type_to_gen_welvito",
                    "allowed_verification_type_id",
                    "passport_enter_required",
                    "force_cns_method",
                    "revalidate_all_services",
                    "need_confirm_full_name",
                    "full_name_comfirmed",
                    "client_full_name_id",
                    "last_client_full_name_id",
                    "last_verification_client_full_name_id",
                    "need_confirm_recipient_full_name",
                    "recipient_full_name_comfirmed",
                    "full_name_comfirmed",
                    "recipient_full_name_verification_id",
                    "is_service_list_logic",
                    "is_change_iban_process",
                    "iban_limits_data",
                    "limit_type"
                };
            }
        }
        /// <summary>
        /// Looks up a detail key and returns its uid, priority and full-details flag, or null when
        /// the key is not in the table. A NULL priority comes back as 0 through IFNULL, while uid
        /// and the flag may be null.
        /// </summary>
        public PaymentDetailsDictionaryInfo GetUidForDetailsKey(string key) {
            using (var command =
                        new SQLiteCommand(@"SELECT 
    d.uid,
    IFNULL(d.priority, 0) AS priority,
    d.show_only_on_full_details 
FROM DETAILS_DICTIONARY d
WHERE d.key = @key", Connection)) {
                command.Parameters.AddWithValue("@key", key);

                using (var reader = command.ExecuteReader()) {
                    if (reader.HasRows) {
                        reader.Read();

                        int? uid = reader.SafeValue<int?>("uid");
                        int? priority = reader.SafeValue<int?>("priority");
                        bool? showOnlyOnFullDetails=reader.SafeValue<bool?>("show_only_on_full_details");
                        return new PaymentDetailsDictionaryInfo{Key = key,Uid = uid,Priority = priority, ShowOnlyOnFullDetails= showOnlyOnFullDetails};

                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Writes every entry in a single transaction; REPLACE removes any row that clashes on a
        /// unique constraint before inserting, so re-sending a key overwrites it. A SQLiteException
        /// is logged as fatal and not rethrown, and the transaction is disposed without being
        /// committed; other exception types propagate to the caller.
        /// </summary>
        public void UpadateDetailsDictionary(IEnumerable<PaymentDetailsDictionaryInfo> displayDetails) {
            lock (_locker) {
                try {
                    using (var transaction = Connection.BeginTransaction()) {
                        string query = "REPLACE INTO DETAILS_DICTIONARY (key, uid, priority, show_only_on_full_details) VALUES(@key, @uid, @priority, @show_only_on_full_details)";

                        foreach (var details in displayDetails) {
                            using (var command = new SQLiteCommand(query, Connection)) {
                                command.Parameters.Add("@key", DbType.String);
                                command.Parameters["@key"].Value = details.Key;
                                command.Parameters.Add("@uid", DbType.Int32);
                                command.Parameters["@uid"].Value = details.Uid;
                                command.Parameters.Add("@priority", DbType.Int32);
                                command.Parameters["@priority"].Value = details.Priority;
                                command.Parameters.Add("@show_only_on_full_details", DbType.Boolean);
                                command.Parameters["@show_only_on_full_details"].Value =
                                    details.ShowOnlyOnFullDetails;

                                command.ExecuteNonQuery();
                            }
                        }

                        // Only this commit makes the writes visible; an exception before it leaves
                        // the table as it was.
                        transaction.CheckAndCommit();
                    }
                } catch (SQLiteException e) {
                    Logger.FatalFormat("Помилка при оновленні словника реквізитів. {0}", e.Message);
                }
            }
        }
        
        /// <summary>
        /// Returns every blacklisted key, or an empty list when the table is empty.
        /// </summary>
        public IEnumerable<string> GetBlacklistDetailsKeys() {
            var retVal = new List<string>();
            using (var command =
                new SQLiteCommand("SELECT [key] FROM BLACKLIST_DETAILS_DICTIONARY", Connection)) {
                using (var reader = command.ExecuteReader()) {
                    if (reader.HasRows) {
                        while (reader.Read()) {
                            retVal.Add(reader.SafeValue<string>("key"));
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Replaces the whole blacklist: the delete and the inserts share one transaction, so a
        /// failure leaves the previous set in place instead of an empty or partial one. As in
        /// UpadateDetailsDictionary, a SQLiteException is logged and swallowed.
        /// </summary>
        public void UpdateBlacklistDetailsKeys(IEnumerable<string> keys) {
            lock (_locker) {
                try {
                    using (var transaction = Connection.BeginTransaction()) {
                        string query = "DELETE FROM BLACKLIST_DETAILS_DICTIONARY";

                        using (var command = new SQLiteCommand(query, Connection)) {
                            command.ExecuteNonQuery();
                        }

                        // REPLACE lets repeated keys in the input collapse onto one row if key is
                        // unique, instead of failing the transaction.
                        query = "REPLACE INTO BLACKLIST_DETAILS_DICTIONARY (key) VALUES(@key)";

                        foreach (var key in keys) {
                            using (var command = new SQLiteCommand(query, Connection)) {
                                command.Parameters.Add("@key", DbType.String);
                                command.Parameters["@key"].Value = key;
                                command.ExecuteNonQuery();
                            }
                        }
                        transaction.CheckAndCommit();
                    }
                } catch (SQLiteException e) {
                    Logger.FatalFormat("Помилка при оновленні чорного списку реквізитів. {0}", e.Message);
                }
            }
        }
        #endregion DetailsDictionary

        #region EventLog Methods
        /// <summary>
        /// Maps an event source number to event codes that must not be logged. The map is built
        /// once from a kiosk property and cached in _doNotSaveEvents, so a later change to that
        /// property is not picked up by this code; an empty or missing property yields an empty
        /// map.
        /// </summary>
        private Dictionary<int, IEnumerable<int>> DoNotSaveEvents {
            get {
                if (_doNotSaveEvents != null) {
                    return _doNotSaveEvents;
                }

                string goNotSaveEventsIdsStr = GetKioskProperty(KioskPropertyKeys.DoNotSaveEventsIds);
                if (!string.IsNullOrEmpty(goNotSaveEventsIdsStr)) {
                    _doNotSaveEvents = goNotSaveEventsIdsStr.GetDitctionaryIntIEnumerableInt();
                    return _doNotSaveEvents;
                }
                _doNotSaveEvents = new Dictionary<int, IEnumerable<int>>();
                return _doNotSaveEvents;
            }
        }
        /// <summary>
        /// Writes an event unless it is filtered out or repeats the last event stored for the same
        /// source. The filter check runs before the lock is taken, so filtered events never touch
        /// the database.
        /// </summary>
        public void AddToEventLog(EventSource eventSource, EventCode eventCode, string binData) {
            IEnumerable<int> goNotSaveEventsIds;
            if(DoNotSaveEvents.TryGetValue(((int)eventSource), out goNotSaveEventsIds) && goNotSaveEventsIds!=null && goNotSaveEventsIds.Contains((int)eventCode)) {
                return;
            }
                      
            lock (_locker) {
                try {
                    int eventSourceInt = Convert.ToInt32(eventSource);
                    int eventCodeInt = Convert.ToInt32(eventCode);
                    int lastEventCodeInDb = 0;
                    string lastBinDataInDb = string.Empty;

                    using (SQLiteCommand command = new SQLiteCommand(
                          GetLastEventByBySourceQueryString,
                    Connection)) {

                        // Codes in _allwaysSendEvents skip the lookup, which leaves
                        // lastEventCodeInDb at 0 and forces the insert below.
                        if (!_allwaysSendEvents.Contains(eventCode)) {
                            command.Parameters.Add("@event_src_id", DbType.Int32);
                            command.Parameters["@event_src_id"].Value = eventSourceInt;

                            using (var reader = command.ExecuteReader()) {
                                if (reader.HasRows) {
                                    reader.Read();

                                    lastEventCodeInDb = reader.SafeValue<int>("event_id");
                                    // A stored NULL is read as null, so a repeat passed with null
                                    // binData matches it and is skipped, while an empty string
                                    // does not match and is written.
                                    lastBinDataInDb =
                                        reader.IsDBNull(reader.GetOrdinal("bin_data"))
                                            ? null
                                            : reader.GetString(reader.GetOrdinal("bin_data"));
                                }
                            }
                        }
                    }
                    // Example: if the last row for the source is code 12 with data "A", another 12
                    // with "A" is skipped, while 12 with "B" or 13 with "A" is inserted.
                    if (lastEventCodeInDb == 0 || lastEventCodeInDb != eventCodeInt || lastBinDataInDb != binData) {
                        using (
                            SQLiteCommand command =
                                new SQLiteCommand(
                                    "INSERT INTO EVENT_LOG" +
                                    " (event_src_id, event_id, time_occured, bin_data)" +
                                    " VALUES (@event_src_id, @event_id, STRFTIME('%Y-%m-%d %H:%M:%f', 'NOW'), @bin_data)",
                                    Connection)) {

                            command.Parameters.Add("@event_src_id", DbType.Int32);
                            command.Parameters["@event_src_id"].Value = eventSourceInt;
                            command.Parameters.Add("@event_id", DbType.Int32);
                            command.Parameters["@event_id"].Value = eventCodeInt;
                            command.Parameters.Add("@bin_data", DbType.String);
                            // Empty or null data is stored as NULL rather than as an empty string.
                            command.Parameters["@bin_data"].Value = (!string.IsNullOrEmpty(binData) ? (object)binData : DBNull.Value);

                            command.ExecuteNonQuery();
                        }
                    }
                } catch (Exception e) {
                    AddNotSavedLog(eventSource, eventCode, binData);
                    Logger.Error(e.Message,e);
                    throw new SqliteException(e.Message,e);
                }
            }
        }

        /// <summary>
        /// Same as AddToEventLog but every exception is discarded; a failed event has still been
        /// passed to AddNotSavedLog inside AddToEventLog before the exception reaches this catch.
        /// </summary>
        public void AddToEventLogSafe(EventSource eventSource, EventCode eventCode, string binData) {
            try {
                AddToEventLog(eventSource, eventCode, binData);
            } catch (Exception) {
            }
        }
        #endregion EventLog Methods
    }
}
