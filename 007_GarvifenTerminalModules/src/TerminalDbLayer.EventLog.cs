/*
 * Stores and reads terminal data in a local SQLite database through one shared Connection: event
 * log rows, ad-hoc query text, kiosk key/value properties, a serialized terminal map and kiosk
 * lock records. Event entries flow out in batches. EventLogs returns the in-memory entries that
 * could not be written to the table plus up to 50 unsent table rows. MarkEventLogsAsSent then
 * drops the negative-id memory entries and stamps time_sent on the table rows. Kiosk property
 * readers return an empty string when a key is missing or reading fails. Property writers raise
 * KioskPropertiesUpdated after committing. Most writes hold _locker around their command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Text;

using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.Event;
using Garvifen.BusinessObjects.Map;

using Garvifen.Terminal.Modules.Helper;

using Utilities.ExtensionHelpers;
using _Modules = Interfaces.Modules;
using _DB = Interfaces.DB;
using _Events = Interfaces.Event;
using Enums = Interfaces.DB.Enums;
using Exceptions = Interfaces.Exceptions;
using Utilities;

namespace Garvifen.Terminal.Modules
{
    /// <summary>
    /// Класс для работы с сущностями в базе данных
    /// </summary>
    internal partial class TerminalDbLayer :
        _DB.IDBServerAddressManager,
        _DB.IDBAuthorizeManager,
        _DB.IDbAdManager,
        _DB.IDBBillsManager,
        _DB.IDBButtonsManager,
        _DB.IDBCashSnapshotManager,
        _DB.IDBServiceCardManager,
        _DB.IDBCassetteManager,
        _DB.IDBCertificates,
        _DB.IDBKioskDeviceManager,
        _DB.IDBDetailsManager,
        _DB.IDBEventManager,
        _DB.IExecuteQuery,
        _DB.IDBKioskData,
        _DB.IDBKioskLockManager,
        _DB.IDBLanguageManager,
        _DB.IDBPaymentMethodManager,
        _DB.IDBLogsManager,
        _DB.IDBMultimediaManager,
        _DB.IDBPaymentContext,
        _DB.IDBPaymentManager,
        _DB.IDBAdvertisementManager,
        _DB.IDBDispenserManager,
        _DB.IDBPayoutManager,
        _DB.IDBRequestCacheManager,
        _DB.IRestoreDatabasePassword,
        _DB.IDBServiceManager,
        _DB.IDBStatisticManager,
        _DB.IDBSurveyManager,
        _DB.IDBTerminalEvaluations,
        _DB.IDBToDos,
        _DB.IDBTrafficManager,
        _DB.IDBUiResourcesManager,
        _DB.IDBUserManager,
        ITerminalDbLayer,
        _DB.IDBManager,
        Interfaces.IInitializable,
        _DB.IDBTerminalDataProvider,
        _DB.IDBKioskEventManager,
        _DB.IDBSettingsConfig
    {
        #region Event Logs

        /// <summary>
        /// Добавление события в таблицу событий
        /// </summary>
        /// <param name="eventSource">Источник события</param>
        /// <param name="eventCode">код события</param>
        /// <param name="binData">Данные события</param>
        public void AddToEventLogOnBackground(_Events.EventSource eventSource,
            _Events.EventCode eventCode,
            string binData)
        {
            // Passes an AddToEventLog call with the same three arguments to
            // Utilities.Run.OnBackgroundThread instead of making it here.
            Utilities.Run.OnBackgroundThread(() => AddToEventLog(eventSource, eventCode, binData));
        }

        /// <summary>
        /// Получить последний event
        /// </summary>
        /// <param name="eventSource"></param>
        /// <returns></returns>
        public EventLog GetLastEvent(_Events.EventSource eventSource, _Events.EventCode? eventCode = null)
        {
            // The numeric source is used both as the query parameter and as EventSourceID of the
            // result, so that field is never read from the row.
            int src_id = Convert.ToInt32(eventSource);
            using (SQLiteCommand command = new SQLiteCommand(GetLastEventQueryString, Connection))
            {
                // The parameters are bound by name to the text in GetLastEventQueryString.
                command.Parameters.Add("@event_src_id", DbType.Int32);
                command.Parameters["@event_src_id"].Value = src_id;

                // @event_id is declared in every case so the query text always finds it, but it
                // gets a value only when an event code is passed.
                command.Parameters.Add("@event_id", DbType.Int32);
                if (eventCode != null)
                {
                    int event_id = Convert.ToInt32(eventCode.Value);
                    command.Parameters["@event_id"].Value = event_id;
                }

                using (SQLiteDataReader dataReader = command.ExecuteReader())
                {
                    // With no matching row the method returns null, so callers must check for it.
                    if (!dataReader.HasRows)
                        return null;

                    // Only the first row is read, so which event counts as last is decided by the
                    // ordering in GetLastEventQueryString.
                    dataReader.Read();
                    return new EventLog
                    {
                        EventSourceID = src_id,
                        EventLogID = dataReader.SafeValue<int>("event_log_id"),
                        EventID = dataReader.SafeValue<int>("event_id"),
                        TimeOccured = dataReader.GetDateTime(dataReader.GetOrdinal("time_occured")),
                        BinData = dataReader.SafeValue<string>("bin_data")
                    };
                }
            }
        }

        /// <summary>
        /// Получение списка событий, которые необходимо отослать
        /// </summary>
        public List<EventLog> EventLogs
        {
            get
            {
                // Entries cached by AddNotSavedLog go first and carry negative ids, so the id list
                // the sender later hands to MarkEventLogsAsSent can mix them with real table ids.
                List<EventLog> eventLogList = new List<EventLog>();

                //если есть сохраняем закешированные логи, которые не получилось сохранить в базу данных из-за ошибок
                eventLogList.AddRange(_logsThatCouldNotBeSavedInDatabase);

                // Only the 50 oldest unsent rows are taken by id order, on top of every cached
                // entry; for example, 120 unsent rows need three rounds of reading and marking
                // before all are sent.
                try
                {
                    //Сначала отсылаются старые логи
                    using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM EVENT_LOG WHERE time_sent IS NULL ORDER BY " +
                        "event_log_id ASC LIMIT 50", Connection))
                    {
                        using (SQLiteDataReader dataReader = command.ExecuteReader())
                        {
                            if (dataReader.HasRows)
                            {
                                while (dataReader.Read())
                                {
                                    EventLog eventLog = new EventLog
                                    {
                                        EventLogID = dataReader.SafeValue<int>("event_log_id"),
                                        EventID = dataReader.SafeValue<int>("event_id"),
                                        EventSourceID = dataReader.SafeValue<int>("event_src_id"),
                                        TimeOccured = dataReader.GetDateTime(dataReader.GetOrdinal("time_occured")),
                                        BinData = dataReader.SafeValue<string>("bin_data")
                                    };

                                    // Only the returned copy is cut to its first 2048 characters,
                                    // so a 3000-character bin_data is sent as 2048 characters
                                    // while the stored row keeps all 3000.
                                    if (eventLog.BinData != null && eventLog.BinData.Length > 2048)
                                        eventLog.BinData = eventLog.BinData.Remove(2048);

                                    eventLogList.Add(eventLog);
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // A database error is only logged, and the cached entries plus any rows read
                    // before the error are still returned.
                    Logger.Error(exception.Message, exception);
                }

                return eventLogList;
            }
        }

        /// <summary>
        /// Ставит отметку о том, что данные отослались и записываем в таблице событий время о доставке
        /// </summary>
        /// <param name="eventLogIds">ИД событий (разделенные запятой без пробела)</param>
        public void MarkEventLogsAsSent(string eventLogIds)
        {
            // The removal from the cache and the UPDATE run under one lock, so the cache and table
            // changes for one id list happen together for other _locker users.
            lock (_locker)
                try
                {
                    // Cached entries are removed first, using only the negative ids in the string.
                    RemoveNotSavedLog(eventLogIds);

                    // Only tokens that parse as long are kept, so the IN list holds numbers alone;
                    // for "12, 13,x,-1" the list becomes 12,13,-1 and "x" is dropped.
                    var ids = new List<long>();
                    foreach (var part in (eventLogIds ?? string.Empty).Split(','))
                        if (long.TryParse(part.Trim(), out long id))
                            ids.Add(id);

                    // If no token parses, the statement ends in "in ()", which SQLite accepts and
                    // which matches no row.
                    using (SQLiteCommand command = new SQLiteCommand("UPDATE EVENT_LOG SET time_sent = CURRENT_TIMESTAMP WHERE " +
                        $@"(event_log_id in ({string.Join(",", ids)}))", Connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                catch (SQLiteException e)
                {
                    // The SQLite error is recorded as a Database/Unhandled event and then rethrown
                    // wrapped in Exceptions.SqliteException. This runs while _locker is still
                    // held.
                    EventManager.AddToEventLog(_Events.EventSource.Database, _Events.EventCode.Unhandled, e.Message);
                    throw new Exceptions.SqliteException(e.Message, e);
                }
        }

        /// <summary>
        /// Удаление записи из таблицы EVENT_LOG по идентификатору записи
        /// </summary>
        /// <param name="eventLogId">Идентификатор записи</param>
        public void DeleteEventLogEntry(int eventLogId)
        {
            lock (_locker)
                try
                {
                    // Deletes the row whether or not it was sent; an id with no row changes
                    // nothing and raises no error.
                    using (SQLiteCommand command = new SQLiteCommand("DELETE FROM EVENT_LOG WHERE (event_log_id = @event_log_id)", Connection))
                    {
                        command.Parameters.Add("@event_log_id", DbType.Int32);
                        command.Parameters["@event_log_id"].Value = eventLogId;

                        command.ExecuteNonQuery();
                    }
                }
                catch (SQLiteException e)
                {
                    EventManager.AddToEventLog(_Events.EventSource.Database, _Events.EventCode.Unhandled, e.Message);
                    throw new Exceptions.SqliteException(e.Message, e);
                }
        }
        /// <summary>
        /// Удаление записи из таблицы EVENT_LOG отправленных событий по дате
        /// </summary>
        /// <param name="dateTime">Дата</param>
        public void DeleteEventLogEntry(DateTime dateTime)
        {
            lock (_locker)
                try
                {
                    //Удаляем записи из таблицы только с проставленной датой отправки на сервер
                    using (SQLiteCommand command = new SQLiteCommand("DELETE FROM EVENT_LOG WHERE (time_occured < @time_occured) AND (time_sent IS NOT NULL)", Connection))
                    {
                        // The comparison is strict, so rows whose time_occured equals the cutoff
                        // are kept.
                        command.Parameters.Add("@time_occured", DbType.DateTime);
                        command.Parameters["@time_occured"].Value = dateTime;

                        command.ExecuteNonQuery();
                    }
                }
                catch (SQLiteException e)
                {
                    EventManager.AddToEventLog(_Events.EventSource.Database, _Events.EventCode.Unhandled, e.Message);
                    throw new Exceptions.SqliteException(e.Message, e);
                }
        }

        /// <summary>
        /// Добавление лога в список логов
        /// </summary>
        /// <param name="eventSource"></param>
        /// <param name="eventCode"></param>
        /// <param name="binData"></param>
        public static void AddNotSavedLog(_Events.EventSource eventSource,
            _Events.EventCode eventCode,
            string binData)
        {
            // Applies the same 2048-character cut as EventLogs before the text is cached.
            if (!string.IsNullOrEmpty(binData) && binData.Length > 2048)
                binData = binData.Remove(2048);

            // The static counter is decremented before use, so each cached entry gets a value one
            // below the previous one. RemoveNotSavedLog clears only ids below zero, and
            // TimeOccured here is local time.
            _logsThatCouldNotBeSavedInDatabase.Add(new EventLog
            {
                EventLogID = --_notSavedLogId,
                EventSourceID = (int)eventSource,
                EventID = (int)eventCode,
                TimeOccured = DateTime.Now,
                BinData = binData
            });
        }

        /// <summary>
        /// Добавление события в таблицу событий и отправка списка событий в другой поток
        /// </summary>
        /// <param name="eventSource">Источник события</param>
        /// <param name="eventCode">код события</param>
        /// <param name="binData">Данные события</param>
        public void AddToEventLogAndForceSend(_Events.EventSource eventSource,
            _Events.EventCode eventCode,
            string binData)
        {
            // A failure of the write is only logged, so the caller never sees it.
            try
            {
                AddToEventLog(eventSource, eventCode, binData);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
            }
            finally
            {
                // Runs in finally, so the sender is triggered even when the write failed.
                try
                {
                    // The sender is resolved from DependencyManager on each call; a resolution or
                    // send error is logged and swallowed.
                    Utilities.DependencyManager.Resolve<_Modules.IEventsSender>().ForceSendEventsToServer();
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message, e);
                }
            }
        }

        /// <summary>
        /// Удалить из списка несохраненных кешей отправленные события
        /// </summary>
        /// <param name="logIds"></param>
        private void RemoveNotSavedLog(string logIds)
        {
            // With an empty cache there is nothing to match, so the string is not split.
            if (_logsThatCouldNotBeSavedInDatabase.Count == 0) return;
            if (logIds != null)
            {
                // Splitting on ", " and "," and dropping empty parts turns "5, -2,,-3" into "5",
                // "-2", "-3".
                var ids = logIds.Split(new[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries);
                ids?.Foreach(x =>
                 {
                     // Only negative values are looked up, because only cached entries carry them.
                     // Here the text is parsed as int, while MarkEventLogsAsSent parses it as
                     // long.
                     if (int.TryParse(x, out int id) && (id < 0))
                         _logsThatCouldNotBeSavedInDatabase.RemoveWhere(l => l.EventLogID == id);
                 });
            }
        }
        #endregion
        #region Execute query
        /// <summary>
        /// Выполнение запроса типа SELECT
        /// </summary>
        /// <param name="queryString"></param>
        /// <returns></returns>
        public string ExecuteSelectQuery(string queryString)
        {
            // Builds quoted, comma-separated text: a header line of column names, then one line
            // per row. A table with columns key and value and one row gives "key","value" followed
            // by "a","1", each line ending with Environment.NewLine.
            const string separator = "\"";
            const string fieldSeparator = ",";

            StringBuilder result = new StringBuilder();

            // The query text runs exactly as passed, with no parameters and without taking
            // _locker.
            using (var command = new SQLiteCommand(queryString, Connection))
            {
                using (SQLiteDataReader dataReader = command.ExecuteReader())
                {
                    // With no rows the result is an empty string, not even a header line.
                    if (dataReader.HasRows)
                    {
                        for (int i = 0; i < dataReader.FieldCount; i++)
                        {
                            if (i > 0)
                                result.Append(fieldSeparator);
                            result.Append(separator + dataReader.GetName(i) + separator);
                        }
                        result.Append(Environment.NewLine);

                        while (dataReader.Read())
                        {
                            for (int i = 0; i < dataReader.FieldCount; i++)
                            {
                                if (i > 0)
                                    result.Append(fieldSeparator);
                                // A NULL column yields DBNull, whose text is empty, so it appears
                                // as "".
                                result.Append(separator + dataReader.GetValue(i) + separator);
                            }
                            result.Append(Environment.NewLine);
                        }
                    }
                }
            }

            return result.ToString();
        }
        /// <summary>
        /// Выполнение запроса не типа SELECT
        /// </summary>
        /// <param name="queryString"></param>
        /// <returns></returns>
        public int ExecuteOtherQuery(string queryString)
        {
            // Returns the affected-row count from ExecuteNonQuery; the statement runs under
            // _locker.
            lock (_locker)
            {
                using (var command = new SQLiteCommand(queryString, Connection))
                {
                    return command.ExecuteNonQuery();
                }
            }
        }
        #endregion
        #region KIOSK PROPERTIES
        /// <summary>
        /// Количество свойств
        /// </summary>
        public int KioskPropertiesCount
        {
            get
            {
                // Stays 0 if the reader returns no row.
                var count = 0;

                using (SQLiteCommand cmd = new SQLiteCommand("SELECT COUNT(*) as count FROM KIOSK_PROPERTIES", Connection))
                {
                    using (SQLiteDataReader dataReader = cmd.ExecuteReader())
                    {
                        if (dataReader.Read())
                        {
                            count = dataReader.SafeValue<int>("count");
                        }
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// Получить свойство
        /// </summary>
        /// <param name="name">ключ</param>
        /// <returns>строку-свойство</returns>
        public string GetKioskProperty(string name)
        {
            // Returns the value of the first row for the key. A missing key and a logged error
            // both give String.Empty, so callers that must tell an absent key from an empty value
            // use HasKey.
            lock (_locker)
                try
                {
                    using (var command = new SQLiteCommand("SELECT value FROM KIOSK_PROPERTIES Where key=@key", Connection))
                    {
                        command.Parameters.AddWithValue("@key", name);
                        using (var dataReader = command.ExecuteReader())
                        {
                            if (dataReader.HasRows)
                            {
                                dataReader.Read();
                                return dataReader.SafeValue<string>("value");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message, e);
                }

            return String.Empty;
        }
        /// <summary>
        /// Получить свойство
        /// </summary>
        /// <param name="name">ключ</param>
        /// <param name="timeStamp">метка времени</param>
        /// <returns>строку-свойство</returns>
        public string GetKioskProperty(string name, out DateTime? timeStamp)
        {
            // Has the same lookup and fallbacks as the single-argument overload, and also reports
            // time_stamp.
            lock (_locker)
                try
                {
                    using (var command = new SQLiteCommand("SELECT value, time_stamp FROM KIOSK_PROPERTIES Where key=@key", Connection))
                    {
                        command.Parameters.AddWithValue("@key", name);

                        using (var dataReader = command.ExecuteReader())
                        {
                            if (dataReader.HasRows)
                            {
                                dataReader.Read();

                                // On success the stamp comes from the row; every other path sets
                                // it to null at the end.
                                timeStamp = dataReader.SafeValue<DateTime?>("time_stamp");
                                return dataReader.SafeValue<string>("value");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message, e);
                }

            timeStamp = null;
            return String.Empty;
        }
        /// <summary>
        /// Получить свойство
        /// </summary>
        /// <param name="prop">ключ</param>
        /// <param name="timeStamp">метка времени</param>
        /// <returns>строку-свойство</returns>
        public string GetKioskProperty(Enums.KioskPropertyKeys prop, out DateTime? timeStamp)
        {
            // The enum member's name is the key, so KioskPropertyKeys.CanBeEncashedWithoutCassette
            // looks up the row keyed "CanBeEncashedWithoutCassette".
            return GetKioskProperty(prop.ToString(), out timeStamp);
        }

        /// <summary>
        /// Получить свойство
        /// </summary>
        /// <param name="prop">ключ</param>
        /// <returns>строку-свойство</returns>
        public string GetKioskProperty(Enums.KioskPropertyKeys prop)
        {
            return GetKioskProperty(prop.ToString());
        }

        /// <summary>
        /// Может ли быть диспенсер инкассирован при снятии кассеты  
        /// </summary>
        public bool CanBeEncashedWithoutCassette
        {
            get
            {
                bool canBeEncashed = false;
                try
                {
                    // bool.TryParse accepts "true" or "false" in any letter case. A missing key
                    // (empty string), "1" or any other text leaves the result false.
                    if (bool.TryParse(GetKioskProperty(Enums.KioskPropertyKeys.CanBeEncashedWithoutCassette), out
                        bool canBeEncashedValue))
                        canBeEncashed = canBeEncashedValue;
                }
                catch (Exception e)
                {
                    // Only the message is logged here, without the exception object.
                    Logger.Error(e.Message);
                }

                return canBeEncashed;
            }
        }

        /// <summary>
        /// Обновление свойства
        /// </summary>
        /// <param name="key">ключ</param>
        /// <param name="value">значение</param>
        /// <param name="setTimeStamp">будет ли добавляться метка времени</param>
        /// <returns>результат обновления</returns>
        public bool UpdateKioskProperty(string key, string value, bool setTimeStamp = false)
        {
            // Reads the current state, skips the write when nothing changes, and otherwise updates
            // or inserts in a transaction. It then raises KioskPropertiesUpdated with the key and
            // returns true.
            return this.ExecuteWithExceptionHandler(() =>
            {
                var currentValue = GetKioskProperty(key);
                // Presence comes from HasKey and not from the returned value, because
                // GetKioskProperty yields an empty string both for a missing key and for an empty
                // value.
                var hasKey = HasKey(key);

                //Запись в таблицу не будет, поскольку обновляемое значение равно текущему
                if (hasKey && value == currentValue)
                {
                    Logger.InfoFormat("Свойство {0} не было измененно так как установленно такое же значение.", key);
                    return false;
                }

                lock (_locker)
                {
                    using (var transaction = Connection.BeginTransaction())
                    {
                        // Only fixed fragments are joined into the SQL; key and value stay
                        // parameters. With hasKey false and setTimeStamp true, the text becomes an
                        // INSERT of key, value and time_stamp, with the stamp taken as local time.
                        // An UPDATE without setTimeStamp leaves the old stamp as it was.
                        using (var command = new SQLiteCommand(hasKey
                            ? "UPDATE KIOSK_PROPERTIES SET value = @value" + (setTimeStamp ? ", time_stamp = DATETIME(CURRENT_TIMESTAMP, 'localtime')" : string.Empty) + " WHERE key = @key"
                            : "INSERT INTO KIOSK_PROPERTIES (key, value" + (setTimeStamp ? ", time_stamp" : string.Empty) + ") VALUES (@key, @value" + (setTimeStamp ? ", DATETIME(CURRENT_TIMESTAMP, 'localtime')" : string.Empty) + ")", Connection, transaction))
                        {
                            command.Parameters.Add("@key", DbType.String);
                            command.Parameters["@key"].Value = key;
                            command.Parameters.Add("@value", DbType.String);
                            command.Parameters["@value"].Value = value;

                            command.ExecuteNonQuery();
                        }
                        transaction.CheckAndCommit(true);
                    }
                }

                // Raised after the lock is released, so handlers run without holding _locker.
                OnKioskPropertyUpdated(key);
                return true;
            });
        }

        /// <summary>
        /// Обновление временной метки для настройки
        /// </summary>
        /// <param name="key">ключ</param>
        public void UpdateKioskPropertyTimeStamp(string key)
        {
            // Takes no _locker. A key with no row updates nothing, and the stamp is written in
            // local time as in UpdateKioskProperty.
            using (var transaction = Connection.BeginTransaction())
            {
                using (var command = new SQLiteCommand("UPDATE KIOSK_PROPERTIES SET time_stamp = DATETIME(CURRENT_TIMESTAMP, 'localtime') WHERE key = @key", Connection, transaction))
                {
                    command.Parameters.Add("@key", DbType.String);
                    command.Parameters["@key"].Value = key;

                    command.ExecuteNonQuery();
                }
                transaction.CheckAndCommit(true);
            }
        }
        /// <summary>
        /// Обновление временной метки для настройки
        /// </summary>
        /// <param name="prop">Настройка</param>
        public void UpdateKioskPropertyTimeStamp(Enums.KioskPropertyKeys prop)
        {
            UpdateKioskPropertyTimeStamp(prop.ToString());
        }

        /// <summary>
        /// Обновление множества свойств. Все существующие свойства удаляются и заменяются переданными
        /// </summary>
        /// <param name="properties">добавляемые\обновляемые свойства</param>
        public void UpdateKioskProperties(IDictionary<string, string> properties)
        {
            // Replaces the whole table inside one transaction. An exception before the commit,
            // such as a null dictionary after the DELETE, leaves the transaction uncommitted when
            // it is disposed, so the old rows stay. An empty dictionary empties the table.
            lock (_locker)
            {
                using (var transaction = Connection.BeginTransaction())
                {
                    using (var command = new SQLiteCommand("DELETE FROM KIOSK_PROPERTIES", Connection, transaction))
                    {
                        command.ExecuteNonQuery();
                    }

                    foreach (var prop in properties)
                    {
                        // Inserts only key and value, so every time_stamp held before the
                        // replacement is lost.
                        using (var command = new SQLiteCommand("INSERT INTO KIOSK_PROPERTIES (key, value) VALUES (@key, @value)", Connection, transaction))
                        {
                            command.Parameters.Add("@key", DbType.String);
                            command.Parameters["@key"].Value = prop.Key;
                            command.Parameters.Add("@value", DbType.String);
                            command.Parameters["@value"].Value = prop.Value;

                            command.ExecuteNonQuery();
                        }
                    }

                    transaction.CheckAndCommit(true);
                }
            }
            // A null key tells handlers that the whole property set changed, not a single key.
            OnKioskPropertyUpdated();
        }

        /// <summary>
        /// Получить все свойства для терминала
        /// </summary>
        public IDictionary<string, string> GetAllKioskProperties()
        {
            lock (_locker)
            {
                var props = new Dictionary<string, string>();

                try
                {
                    using (var command = new SQLiteCommand("SELECT key, value FROM KIOSK_PROPERTIES", Connection))
                    {
                        using (var dataReader = command.ExecuteReader())
                        {
                            if (dataReader.HasRows)
                            {
                                while (dataReader.Read())
                                {
                                    var key = dataReader.SafeValue<string>("key");
                                    // Rows with a null or empty key are skipped.
                                    if (!string.IsNullOrEmpty(key))
                                    {
                                        var value = dataReader.SafeValue<string>("value");
                                        // TryAdd keeps the first value when the table holds the
                                        // same key more than once.
                                        props.TryAdd(key, value);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // After an error the properties read so far are still returned.
                    Logger.Error(e.Message, e);
                }

                return props;
            }
        }

        /// <summary>
        /// Карта терминала
        /// </summary>
        public KioskMap MapData
        {
            get
            {
                KioskMap map = null;
                // The map is stored as Base64 text under the fixed key 'mapData' in CONFIG; the
                // property is null when that row is absent.
                const string query = "SELECT value FROM CONFIG WHERE key = 'mapData' LIMIT 1";

                using (var command = new SQLiteCommand(query, Connection))
                {
                    using (var dataReader = command.ExecuteReader())
                    {
                        if (dataReader.Read())
                        {
                            var data = dataReader.GetString(dataReader.GetOrdinal("value"));
                            // The Base64 text is decoded back to the bytes passed to SetMapData
                            // and handed to ArchiverSerializer.ExtractObject<KioskMap>. Malformed
                            // text throws FormatException from Convert.FromBase64String.
                            map = ArchiverSerializer.ExtractObject<KioskMap>(Convert.FromBase64String(data));
                        }
                    }
                }
                return map;
            }
        }

        /// <summary>
        /// Добавление карты терминала в таблицу конфигурации терминала
        /// </summary>
        /// <param name="data"></param>
        public void SetMapData(byte[] data)
        {
            // Two statements in one command text remove any old map and insert the new one, so at
            // most one 'mapData' row remains. The command runs without _locker or a transaction.
            const string query = @"DELETE FROM CONFIG WHERE key = @key; INSERT INTO CONFIG(key,value) VALUES(@key,@value)";

            using (var command = new SQLiteCommand(query, Connection))
            {
                command.Parameters.Add(@"@key", DbType.String);
                command.Parameters[@"@key"].Value = "mapData";

                command.Parameters.Add(@"@value", DbType.String);
                // Bytes are stored as Base64 text so MapData can decode them back; null data
                // throws from Convert.ToBase64String before anything is executed.
                command.Parameters[@"@value"].Value = Convert.ToBase64String(data);

                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Получить инкасатора терминала из локальной базы данных
        /// </summary>
        /// <returns></returns>
        public Enums.Collector GetKioskCollector()
        {
            lock (_locker)
                try
                {
                    // The collector is kept as an integer under the fixed key 'Encashmentor'.
                    using (var command = new SQLiteCommand("SELECT value FROM KIOSK_PROPERTIES Where key = 'Encashmentor'", Connection))
                    {
                        using (var dataReader = command.ExecuteReader())
                        {
                            if (dataReader.HasRows)
                            {
                                dataReader.Read();
                                // The integer is cast to Enums.Collector without a range check, so
                                // any stored number becomes an enum value.
                                return (Enums.Collector)dataReader.SafeValue<int>("value");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message, e);
                }

            // Agent is returned when the key is missing or reading throws.
            return Enums.Collector.Agent;
        }

        /// <summary>
        /// Проверка наличия заданного ключа в настройках
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <returns></returns>
        public bool HasKey(string key)
        {
            // True when at least one row has the key; a logged error gives false, the same as a
            // missing key.
            lock (_locker)
                try
                {
                    using (var command = new SQLiteCommand("SELECT key FROM KIOSK_PROPERTIES Where key=@key", Connection))
                    {
                        command.Parameters.AddWithValue("@key", key);
                        using (var dataReader = command.ExecuteReader())
                        {
                            return dataReader.HasRows;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message, e);
                }

            return false;

        }

        /// <summary>
        /// Handlers receive the changed key string, or null after a bulk replace, as the sender
        /// argument rather than this object.
        /// </summary>
        public event EventHandler KioskPropertiesUpdated;

        private void OnKioskPropertyUpdated(string key = null)
        {
            KioskPropertiesUpdated?.Invoke(key, EventArgs.Empty);
        }
        #endregion
        #region KIOSK_LOCKS
        /// <summary>
        /// Добавляет данные о блокировке терминала
        /// </summary>
        /// <param name="kioskLockId">Идентификационный номер блокировки</param>
        /// <param name="servId">Идентификационный номер службы</param>
        public void InsertKioskLock(long kioskLockId, int servId)
        {
            // The id is bound as DbType.Double although it is passed as long. The value is stored
            // as an empty string, and time_closed is left unset, so the new lock counts as open
            // for CloseAllKioskLocks.
            ExecuteWithExceptionHandler(() =>
            {
                lock (_locker)
                {
                    using (var cmd = new SQLiteCommand("INSERT INTO KIOSK_LOCKS (kiosk_lock_id, kiosk_lock_value, serv_id) VALUES (@kiosk_lock_id, @kiosk_lock_value, @serv_id)", Connection))
                    {
                        cmd.Parameters.Add("@kiosk_lock_id", DbType.Double).Value = kioskLockId;
                        cmd.Parameters.Add("@kiosk_lock_value", DbType.String).Value = String.Empty;
                        cmd.Parameters.Add("@serv_id", DbType.Int32).Value = servId;

                        cmd.ExecuteNonQuery();
                    }
                }
            });
        }

        /// <summary>
        /// Закрывает ВСЕ (не только свои) данные о блокировках
        /// </summary>
        public int CloseAllKioskLocks()
        {
            // Stamps time_closed on every open lock whatever its serv_id, and returns the count,
            // so three open rows give 3.
            return this.ExecuteWithExceptionHandler(() =>
            {
                int numberOfClosedLocks;

                lock (_locker)
                {
                    using (var cmd = new SQLiteCommand("UPDATE KIOSK_LOCKS SET time_closed = CURRENT_TIMESTAMP WHERE time_closed IS NULL", Connection))
                    {
                        numberOfClosedLocks = cmd.ExecuteNonQuery();
                    }
                }

                return numberOfClosedLocks;
            });
        }

        /// <summary>
        /// Получить закрытые коски-локи, которые ещё не отправлены
        /// </summary>
        /// <returns></returns>
        public IList<BusinessObjects.Kiosk.KioskLosk> NotClosedKioskLocks =>
            ExecuteWithExceptionHandler(() =>
            {
                // Collects locks that are already closed and still have need_send = 1;
                // MarkKioskLockAsSent clears that flag.
                var notClosedKioskLock = new List<BusinessObjects.Kiosk.KioskLosk>();

                // kiosk_lock_id is cast to integer because writers bind it as DbType.Double, and
                // the reader takes it as long. serv_id is selected but not copied into the result.
                using (var cmd = new SQLiteCommand("select " +
                                                   "cast(kl.[kiosk_lock_id] as integer) as kiosk_lock_id," +
                                                   "kl.[kiosk_lock_value]," +
                                                   "kl.[serv_id] " +
                                                   "from " +
                                                   "[KIOSK_LOCKS] as kl " +
                                                   "where " +
                                                   "kl.[need_send] = 1 and " +
                                                   "time_closed is not null",
                    Connection))
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var kioskLock = new BusinessObjects.Kiosk.KioskLosk
                                {
                                    kioskLockId = reader.SafeValue<long>("kiosk_lock_id"),
                                    kioskLockValue = reader.SafeValue<string>("kiosk_lock_value")
                                };

                                notClosedKioskLock.Add(kioskLock);
                            }
                        }
                    }
                }

                return notClosedKioskLock;
            });

        /// <summary>
        /// Устанавливает коски-локу нужно/не нужно закрывать
        /// </summary>
        /// <param name="kioskLoskId">Идентификатор коски-локи</param>
        public void MarkKioskLockNeedToClose(double kioskLoskId)
        {
            //Отмечаем локу как закрытую
            ExecuteWithExceptionHandler(() =>
            {
                // Overwrites time_closed with the current time even when it was already set, and
                // leaves need_send unchanged. A row whose need_send is 1 therefore shows up in
                // NotClosedKioskLocks afterwards.
                lock (_locker)
                {
                    using (var cmd = new SQLiteCommand("UPDATE KIOSK_LOCKS SET         time_closed = CURRENT_TIMESTAMP " +
                                                       "WHERE (kiosk_lock_id = @kiosk_lock_id)",
                        Connection))
                    {
                        cmd.Parameters.Add("@kiosk_lock_id", DbType.Double).Value = kioskLoskId;
                        cmd.ExecuteNonQuery();
                    }
                }
            });
        }

        /// <summary>
        /// Устанавливает коски-локе, что оно больше не нуждается в закрытии.
        /// </summary>
        /// <param name="kioskLoskId">Идентификатор коски-локи</param>
        public void MarkKioskLockAsSent(long kioskLoskId)
        {
            //Отмечаем локу как закрытую
            ExecuteWithExceptionHandler(() =>
            {
                // Clears need_send so the row leaves NotClosedKioskLocks. ifnull keeps an existing
                // closing time and fills it only for a lock that is still open.
                lock (_locker)
                {
                    using (var cmd = new SQLiteCommand("UPDATE KIOSK_LOCKS SET need_send = 0, " +
                                                        "time_closed = ifnull(time_closed, CURRENT_TIMESTAMP) " +
                                                        "WHERE (kiosk_lock_id = @kiosk_lock_id)",
                        Connection))
                    {
                        cmd.Parameters.Add("@kiosk_lock_id", DbType.Double).Value = kioskLoskId;
                        cmd.ExecuteNonQuery();
                    }
                }
            });
        }
        #endregion
    }
}
