/*
 * Stores and reads terminal data in a local SQLite database through the shared Connection. The
 * data covers configuration settings received from the server, statistic type definitions,
 * per-kiosk aggregated statistics, and per-service transition and payment counters. Counters are
 * accumulated by updating a matching pending row or inserting a new one. Readers return rows still
 * flagged need_to_send (or, for settings, with no sent_date), and the Mark methods clear that
 * state after upload, so the usual order is accumulate, read for sending, then mark as sent. Some
 * methods serialize access through _locker while others run without taking it.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.Terminal.Modules.Helper;
using Interfaces.DB.Enums;
using Utilities.ExtensionHelpers;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer
    {
        #region KioskConfig

        /// <summary>
        /// Отметить сообщение как отправленное
        /// </summary>
        /// <param name="id">идентификатор сообщения</param>
        /// <param name="sentTime">время отправки</param>
        public void MarkConfigSettingsAsSent(int id, DateTime sentTime)
        {
            // Serializes this update with the other methods that lock _locker around the shared
            // Connection.
            lock (_locker)
            {
                // Every row with this kiosk_config_id gets the same sent_date; if no row matches,
                // nothing changes and no error is raised.
                using (var sqlCommand = new SQLiteCommand(
                    @"UPDATE KIOSK_CONFIG_SETTINGS
                                   set sent_date = @sent_date
                                   where kiosk_config_id = @kiosk_config_id", Connection))
                {
                    // The int id is bound as Int64, which SQLite compares as an ordinary integer.
                    sqlCommand.Parameters.Add("@kiosk_config_id", System.Data.DbType.Int64).Value = id;
                    sqlCommand.Parameters.Add("@sent_date", System.Data.DbType.DateTime).Value = sentTime;
                    sqlCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Информация об изменениях в настройках терминала
        /// </summary>
        /// <returns>информация об изменениях в настройках терминала</returns>
        public List<ConnectionSettingsConfig> GetSettingsConfig
        {
            // Runs a fresh query on every access and does not take _locker. Only rows with a NULL
            // sent_date are returned, in kiosk_config_id order, so a setting stops appearing once
            // MarkConfigSettingsAsSent has stamped it.
            get
            {
                // The list is created before the query, so a table with no unsent rows gives an
                // empty list rather than null.
                var result = new List<ConnectionSettingsConfig>();
                using (var sqlCommand = new SQLiteCommand(
                    @"SELECT * FROM KIOSK_CONFIG_SETTINGS where sent_date IS NULL ORDER BY kiosk_config_id", Connection))
                {
                    using (var reader = sqlCommand.ExecuteReader())
                    {
                        // With no rows the loop is skipped and the empty list is returned.
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // user_id is read as a nullable int, so rows without a user are
                                // kept, with UserId left unset.
                                var item = new ConnectionSettingsConfig
                                {
                                    // настройка терминала получена с сервера
                                    KioskConfigId = reader.SafeValue<int>("kiosk_config_id"),
                                    // название настройки
                                    SettingName = reader.SafeValue<string>("setting_name"),
                                    // значение настройки
                                    SettingValue = reader.SafeValue<string>("setting_value"),
                                    // дата/время получения настроек с сервера
                                    ChangeDate = reader.SafeValue<DateTime>("change_date"),
                                    // информация о пользователе терминала
                                    UserId = reader.SafeValue<int?>("user_id")
                                };
                                result.Add(item);
                            }
                        }
                    }
                }
                // Results are materialized into the list before the reader is disposed, so callers
                // never hold an open reader.
                return result;
            }
        }

        /// <summary>
        /// получить значение информации из конфигурационного файла
        /// </summary>
        /// <param name="parameter">требуемый параметр</param>
        /// <returns>значение указанного параметра</returns>
        public string GetConfigValue(KioskConfigParameters parameter)
        {
            // The enum member's name is used as setting_name, so renaming a member changes which
            // stored setting is found.
            return GetConfigValue(parameter.ToString());
        }

        /// <summary>
        /// получить значение информации из конфигурационного файла
        /// </summary>
        /// <param name="parameterName">требуемый параметр</param>
        /// <returns>значение указанного параметра</returns>
        public string GetConfigValue(string parameterName)
        {
            // получаем последнее значение настройки
            using (var sqlCommand = new SQLiteCommand(
                "SELECT setting_value FROM KIOSK_CONFIG_SETTINGS WHERE setting_name = @setting_name ORDER BY change_date DESC LIMIT 1", Connection))
            {
                // Several rows can share one setting_name; the query orders them by change_date
                // descending and takes one, so the most recently changed value wins.
                sqlCommand.Parameters.Add("@setting_name", System.Data.DbType.String).Value = parameterName;
                // ExecuteScalar returns null when no row matches, so an unknown setting name gives
                // null.
                return (string)sqlCommand.ExecuteScalar();
            }
        }

        /// <summary>
        /// удалить значение информации из конфигурационного файла
        /// </summary>
        /// <param name="parameter">требуемый параметр</param>
        public void DeleteConfigValue(KioskConfigParameters parameter)
        {
            // The enum member's name is the key, exactly as in the matching GetConfigValue
            // overload.
            DeleteConfigValue(parameter.ToString());
        }

        /// <summary>
        /// удалить значение информации из конфигурационного файла
        /// </summary>
        /// <param name="parameterName">требуемый параметр</param>
        public void DeleteConfigValue(string parameterName)
        {
            // удаляем запись
            using (var sqlCommand = new SQLiteCommand(
                "DELETE FROM KIOSK_CONFIG_SETTINGS WHERE setting_name = @setting_name", Connection))
            {
                // Removes every row for this name, including older values, so a later
                // GetConfigValue for it returns null.
                sqlCommand.Parameters.Add("@setting_name", System.Data.DbType.String).Value = parameterName;
                // Deleting a name that does not exist affects zero rows and raises no error.
                sqlCommand.ExecuteNonQuery();
            }
        }

        #endregion

        /// <summary>
        /// Обновить типы статистики
        /// </summary>
        /// <param name="info">список типов статистики</param>
        public void UpdateStatisticsTypes(List<StatisticType> info)
        {
            // The whole replacement of the type table runs under _locker, so other locked readers
            // never see it half-rebuilt.
            lock (_locker)
            {
                // A null list returns before any transaction, leaving the table as it was. An
                // empty list still proceeds and commits an empty table.
                if (info == null)
                {
                    return;
                }

                // Declared outside the try so that catch and finally can roll back and dispose
                // whatever was created.
                SQLiteTransaction transaction = null;
                try
                {
                    // создается транзакция
                    transaction = Connection.BeginTransaction();
                    // удаляются все типы в таблице STATISTIC_TYPES
                    using (var sqlCommand = new SQLiteCommand("DELETE FROM STATISTIC_TYPES", Connection, transaction))
                    {
                        // Clearing the table first makes the update a full replacement: types
                        // absent from info disappear, within the same transaction as the inserts.
                        sqlCommand.ExecuteNonQuery();
                    }

                    // обходятся все типы статистики
                    foreach (var item in info)
                    {
                        // REPLACE is used instead of INSERT so that, where statistic_type_id is
                        // constrained as unique, a repeated id in info leaves the last item's
                        // values rather than failing.
                        using (var insertCommand = new SQLiteCommand(
                                   @"REPLACE INTO STATISTIC_TYPES (statistic_type_id, statistic_author_id, sending_frequency, grouping_period_type, group_by_object_id)
                                                    VALUES (@statistic_type_id, @statistic_author_id, @sending_frequency, @grouping_period_type, @group_by_object_id)",
                                   Connection, transaction))
                        {
                            insertCommand.Parameters.Add("@statistic_type_id", System.Data.DbType.Int32).Value = item.StatisticTypeID;
                            insertCommand.Parameters.Add("@statistic_author_id", System.Data.DbType.Int32).Value = item.StatisticAuthorID;
                            insertCommand.Parameters.Add("@sending_frequency", System.Data.DbType.Int32).Value = item.SendingFrequency;
                            insertCommand.Parameters.Add("@grouping_period_type", System.Data.DbType.Int32).Value = item.GroupPeriodType;
                            // GroupByObjectID is bound as Boolean; GetStatisticType reads it back
                            // with SafeValue<bool>.
                            insertCommand.Parameters.Add("@group_by_object_id", System.Data.DbType.Boolean).Value = item.GroupByObjectID;

                            //выполняется sql-команда
                            insertCommand.ExecuteNonQuery();
                        }
                    }

                    // подтверждается транзакция
                    transaction.CheckAndCommit(true);
                }
                catch (SQLiteException e)
                {
                    // если ошибка возникает при создании транзации - не отменяем ее
                    if (transaction != null)
                    {
                        // Only SQLite errors reach this rollback, and only when BeginTransaction
                        // itself succeeded; if the transaction was never created, transaction is
                        // still null.
                        transaction.CheckAndRollback(false);
                    }
                    // The failure is logged before rethrowing, so both the log and the caller see
                    // it.
                    Logger.FatalFormat("ошибка при обновлении типов статистики. {0}", e.Message);
                    // The bare throw keeps the original stack trace for the caller.
                    throw;
                }
                finally
                {
                    // освобождаются ресурсы
                    if (transaction != null)
                    {
                        // Runs on success and on failure, so the transaction object is always
                        // released once created.
                        transaction.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Получить выбранный StatisticType
        /// </summary>
        /// <param name="e">информация о выбранном событии</param>
        /// <remarks>Если StatisticType не найден - возвращается null</remarks>
        /// <returns>статистика о выбранном событии</returns>
        public StatisticType GetStatisticType(StatisticEventArgs e)
        {
            // The lookup runs under _locker, so it does not interleave with UpdateStatisticsTypes
            // rebuilding the table.
            lock (_locker)
            {
                StatisticType result = null;
                using (var sqlCommand = new SQLiteCommand(
                    @"select * from [STATISTIC_TYPES]
                    where [STATISTIC_TYPES].[statistic_type_id] = @statistic_type_id", Connection))
                {
                    // e must not be null; its TypeID is the only filter.
                    sqlCommand.Parameters.Add("@statistic_type_id", System.Data.DbType.Int32).Value = e.TypeID;
                    using (var reader = sqlCommand.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            // Only the first row is read; if several rows carry the same
                            // statistic_type_id, the first one returned wins.
                            reader.Read();
                            // StatisticTypeID is copied from the argument rather than read from
                            // the row; the other fields come from the row.
                            result = new StatisticType
                                {
                                    StatisticTypeID = e.TypeID,
                                    StatisticAuthorID = reader.SafeValue<int>("statistic_author_id"),
                                    SendingFrequency = reader.SafeValue<int>("sending_frequency"),
                                    GroupPeriodType = reader.SafeValue<int>("grouping_period_type"),
                                    GroupByObjectID = reader.SafeValue<bool>("group_by_object_id")
                                };
                        }
                    }
                }
                // Stays null when no row matched, as the remarks promise.
                return result;
            }
        }
        

        /// <summary>
        /// Получить статистику терминала для отправки
        /// </summary>
        public List<KioskStatistics> StatisticsToSend
        {
            // Runs two queries and does not take _locker. The first is a cheap check for whether
            // any pending row is due; only then are pending rows read.
            get
            {
                var result = new List<KioskStatistics>();

                // A row is due when it is pending and either never sent or last sent more than
                // sending_frequency seconds ago on SQLite's local clock. Example: with frequency
                // 3600, last sent 10:00 and now 10:30, the cutoff is 09:30, so 10:00 is not due;
                // at 11:01 the cutoff 10:01 makes it due.
                using (var sqlCommand = new SQLiteCommand(
                    @"select count(1) as count
                    from  [STATISTIC_TYPES] as st join  [KIOSK_STATISTICS] as kst
                    on    st.[statistic_type_id] = kst.[statistic_type_id]
                    where kst.[need_to_send] = 1
                    and  (kst.[last_send_date] < datetime('now', 'localtime', '-' || st.sending_frequency || ' seconds')
                       or kst.[last_send_date] is NULL)", Connection))
                {
                    using (var reader = sqlCommand.ExecuteReader())
                    {
                        // An aggregate count always yields exactly one row, so Read is called
                        // without checking its result.
                        reader.Read();
                        if (reader.SafeValue<int>("count") == 0)
                        {
                            // Nothing is due, so the empty list is returned and the second query
                            // is skipped.
                            return result;
                        }
                    }

                }

                // Once any row is due, this query returns every row with need_to_send = 1, without
                // the frequency check or the join, so rows of other types and rows not yet due are
                // included too.
                using (var sqlCommand = new SQLiteCommand(
                     @"select kst.[kiosk_statistic_id], kst.[statistic_type_id], kst.[accounting_date],
                     kst.[statistic_object_id], kst.[statistic_value], kst.[statistic_count]
                     from  [KIOSK_STATISTICS] as kst
                     where kst.[need_to_send] = 1", Connection))
                {
                    using (var reader = sqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var item = new KioskStatistics
                            {
                                KioskStatisticID = reader.SafeValue<int>("kiosk_statistic_id"),
                                StatisticTypeID = reader.SafeValue<int>("statistic_type_id"),
                                AccountingDate = reader.SafeValue<DateTime>("accounting_date"),
                                StatisticObjectID = reader.SafeValue<int?>("statistic_object_id"),
                                StatisticValue = reader.SafeValue<decimal>("statistic_value"),
                                StatisticCount = reader.SafeValue<int>("statistic_count")
                            };
                            
                            result.Add(item);
                        }
                    }
                }

                // The caller is expected to pass these items back to MarkStatisticsAsSend after a
                // successful upload.
                return result;
            }
        }

        #region Методы для статистики услуг и терминала

        /// <summary>
        /// Отметить статистику терминала как отправленную
        /// </summary>
        /// <param name="kStatistics">отправленная статистика</param>
        public void MarkStatisticsAsSend(List<KioskStatistics> kStatistics)
        {
            // Marking runs under _locker so it does not interleave with UpdateKioskStatistic
            // setting need_to_send back to 1.
            lock (_locker)
            {
                // A null list is logged as an error and ignored, without throwing.
                if (kStatistics == null)
                {
                    Logger.Error("received statistics are null");
                    return;
                }

                // The SQL text is built once and reused for every item; only the id parameter
                // changes.
                var sql = new StringBuilder();

                sql.Append("update        [KIOSK_STATISTICS]");
                // last_send_date comes from SQLite's local clock, the same clock StatisticsToSend
                // compares against.
                sql.Append(" set           need_to_send = 0, last_send_date = datetime('now', 'localtime')");
                sql.Append(" where         [KIOSK_STATISTICS].[kiosk_statistic_id] = @kiosk_statistic_id");

                // The per-row updates are grouped in one transaction, so they are committed
                // together by CheckAndCommit.
                using (var transaction = Connection.BeginTransaction())
                {
                    foreach (var item in kStatistics)
                    {
                        using (
                            var command = new SQLiteCommand(
                                (sql.ToString()),
                                Connection))
                        {
                            // Each item is matched only by KioskStatisticID; its other fields are
                            // ignored.
                            command.Parameters.Add("@kiosk_statistic_id", System.Data.DbType.Int32).Value =
                                item.KioskStatisticID;

                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.CheckAndCommit(true);
                }
            }
        }

        /// <summary>
        /// Получить статистику
        /// </summary>
        /// <returns>статистика</returns>
        public KioskStatistics GetKioskStatistic(int statisticTypeId, int? objId, DateTime accountingTime)
        {
            lock (_locker)
            {
                // Finds the accumulator row for one type, object and accounting time;
                // UpdateKioskStatistic and InsertKioskStatistic are the natural follow-ups
                // depending on whether it exists.
                var sql = new StringBuilder();

                sql.Append("select * ");
                sql.Append(" from     [KIOSK_STATISTICS]");
                sql.Append(" where    [KIOSK_STATISTICS].[statistic_type_id] = @statistic_type_id");
                // A null objId switches the test to IS NULL, because = NULL never matches in SQL.
                sql.Append(" and      [KIOSK_STATISTICS].[statistic_object_id] " + (objId.HasValue ? "= @statistic_object_id" : "IS NULL"));
                sql.Append(" and      [KIOSK_STATISTICS].[accounting_date] = @accounting_date");

                KioskStatistics result = null;

                using (var insertCommand = new SQLiteCommand(sql.ToString(), Connection))
                {
                    insertCommand.Parameters.Add("@statistic_type_id", System.Data.DbType.Int32).Value = statisticTypeId;
                    // The object parameter is bound even when null; with the IS NULL form the text
                    // does not reference it.
                    insertCommand.Parameters.Add("@statistic_object_id", System.Data.DbType.Int32).Value = objId;
                    // accounting_date must equal accountingTime exactly, so callers have to pass
                    // the same period value they inserted with.
                    insertCommand.Parameters.Add("@accounting_date", System.Data.DbType.DateTime).Value = accountingTime;

                    using (var reader = insertCommand.ExecuteReader())
                    {
                        // Only the first matching row is used; with no match the result stays
                        // null.
                        if (reader.HasRows)
                        {
                            reader.Read();

                            // Type and object id come from the arguments; need_to_send, value and
                            // accounting date are read through direct typed getters rather than
                            // SafeValue.
                            result = new KioskStatistics
                                         {
                                             StatisticTypeID = statisticTypeId,
                                             StatisticObjectID = objId,
                                             StatisticValue = reader.GetDecimal(reader.GetOrdinal("statistic_value")),
                                             StatisticCount = reader.SafeValue<int>("statistic_count"),
                                             NeedToSend = reader.GetBoolean(reader.GetOrdinal("need_to_send")),
                                             LastSendDate = reader.SafeValue<DateTime?>("last_send_date"),
                                             KioskStatisticID = reader.SafeValue<int>("kiosk_statistic_id"),
                                             AccountingDate = reader.GetDateTime(reader.GetOrdinal("accounting_date"))
                                         };

                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Обновить статистику
        /// </summary>
        /// <param name="kioskStatisticId">ID</param>
        /// <param name="addStatisticValue">добавляемая статистика</param>
        public void UpdateKioskStatistic(int kioskStatisticId, decimal addStatisticValue)
        {
            // The increment runs under _locker so concurrent additions to the same row are
            // serialized in this process.
            lock (_locker)
            {
                var sql = new StringBuilder();

                sql.Append("UPDATE [KIOSK_STATISTICS]");
                // Each call adds one to the count and the given amount to the value. Example:
                // count 4 and value 10.5 plus 2 become 5 and 12.5.
                sql.Append(
                    " SET statistic_count=statistic_count + 1, statistic_value=statistic_value + @statistic_value,");
                // need_to_send is forced back to 1, so a row already marked sent becomes pending
                // again and is picked up on the next send.
                sql.Append(" need_to_send=@need_to_send");
                sql.Append(" WHERE kiosk_statistic_id=@kiosk_statistic_id");

                using (var insertCommand =
                    new SQLiteCommand(sql.ToString(), Connection))
                {
                    insertCommand.Parameters.Add("@statistic_value", System.Data.DbType.Decimal).Value = addStatisticValue;
                    insertCommand.Parameters.Add("@need_to_send", System.Data.DbType.Boolean).Value = true;
                    insertCommand.Parameters.Add("@kiosk_statistic_id", System.Data.DbType.Int32).Value = kioskStatisticId;
                    // An id with no row affects nothing and raises no error.
                    insertCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Вставить статистику
        /// </summary>
        /// <param name="kioskStatistic">статистика</param>
        public void InsertKioskStatistic(KioskStatistics kioskStatistic)
        {
            // The insert runs under _locker, like the matching lookup and update.
            lock (_locker)
            {
                var sql = new StringBuilder();

                // kiosk_statistic_id and last_send_date are not supplied, so the new row starts
                // with no send date and StatisticsToSend treats it as due if need_to_send is true.
                sql.Append("INSERT INTO KIOSK_STATISTICS (statistic_type_id, accounting_date,");
                sql.Append(" statistic_object_id, statistic_value, need_to_send, statistic_count)");
                sql.Append(" VALUES (@statistic_type_id, @accounting_date, @statistic_object_id,");
                sql.Append(" @statistic_value, @need_to_send, @statistic_count)");


                using (
                    var insertCommand = new SQLiteCommand(sql.ToString(),
                                                          Connection))
                {
                    insertCommand.Parameters.Add("@statistic_type_id", System.Data.DbType.Int32).Value = kioskStatistic.StatisticTypeID;
                    insertCommand.Parameters.Add("@accounting_date", System.Data.DbType.DateTime).Value = kioskStatistic.AccountingDate;
                    insertCommand.Parameters.Add("@statistic_object_id", System.Data.DbType.Int32).Value = kioskStatistic.StatisticObjectID;
                    insertCommand.Parameters.Add("@statistic_value", System.Data.DbType.Decimal).Value = kioskStatistic.StatisticValue;
                    insertCommand.Parameters.Add("@need_to_send", System.Data.DbType.Boolean).Value = kioskStatistic.NeedToSend;
                    // statistic_count is bound as UInt32 while the other methods read it as int.
                    insertCommand.Parameters.Add("@statistic_count", System.Data.DbType.UInt32).Value = kioskStatistic.StatisticCount;


                    insertCommand.ExecuteNonQuery();
                }
            }
        }

        #region ServiceStatistics

        /// <summary>
        /// Добавить статистику переходов и платежей по услуге
        /// </summary>
        /// <param name="transitionFrom">Из чего был произведен переход в услугу</param>
        /// <param name="servId">ID услуги</param>
        /// <param name="buttonId">ID кнопки</param>
        /// <param name="servGroupId">ID группы услуг, из которой был произведен переход</param>
        /// <param name="isMultiContext">Признак многоуровневого контекста</param>
        /// <returns>ID добавленной строки</returns>
        public int AddServiceStatistic(ServiceStatisticType transitionFrom, int servId, int? buttonId = null, int? servGroupId = null, bool isMultiContext = false)
        {
            // Does not take _locker. It looks for the latest pending row matching all five keys;
            // only rows with need_to_send = 1 match, so after a row is marked sent, the next
            // transition starts a new row.
            var current = GetLastServiceStatistic(transitionFrom, servId, buttonId, servGroupId, isMultiContext);

            if (current != null)
            {
                // The existing row's id is passed with an increment of 1, and the same id is
                // returned so the caller can later credit payments to it.
                UpdateServiceStatistic(current.ServiceStatisticId, 1);
                return current.ServiceStatisticId;
            }

            // A new row starts with one transition and is pending; its id comes back from
            // InsertServiceStatistic.
            return InsertServiceStatistic(new ServiceStatistic
                                              {
                                                  ServiceStatisticType = (int)transitionFrom,
                                                  ServiceId = servId,
                                                  ButtonId = buttonId,
                                                  ServiceGroupId = servGroupId,
                                                  IsMultiContext = isMultiContext,
                                                  NumberOfTransitions = 1,
                                                  NeedToSend = true
                                              });
        }

        /// <summary>
        /// Увеличивает количество платежей 
        /// </summary>
        /// <param name="serviceStatisticIds">Список ID статистик</param>
        public void IncreaseNumberOfPayments(IEnumerable<int> serviceStatisticIds)
        {
            // The count to add is a parameter, so a single statement can credit several payments
            // to one row.
            const string template = "UPDATE SERVICES_STATISTIC SET number_of_transactions = number_of_transactions + @number_of_transactions WHERE service_statistic_id = @service_statistic_id; ";
            // A null list gives no updates. Grouping merges repeated ids into one statement per
            // row. Example: ids 7, 7 and 9 add 2 to row 7 and 1 to row 9.
            foreach (var item in serviceStatisticIds?.GroupBy(id => id) ?? Enumerable.Empty<IGrouping<int, int>>())
            {
                using (var command = new SQLiteCommand(template, Connection))
                {
                    command.Parameters.Add("@number_of_transactions", System.Data.DbType.Int32).Value = item != null ? item.Count() : 0;
                    command.Parameters.Add("@service_statistic_id", System.Data.DbType.Int32).Value = item.Key;

                    // Runs outside any transaction and lock; an id without a row affects nothing.
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Получить переходы в события для отправки
        /// </summary>
        public List<ServiceStatistic> ServiceStatisticsToSend
        {
            // Returns pending rows whose collection started at least ServicesStatisticSendInterval
            // hours ago. Example: with an interval of 24 and a current time of 12:00 on day 2,
            // rows started at or before 12:00 on day 1 are returned.
            get
            {
                var result = new List<ServiceStatistic>();
                using (var sqlCommand = new SQLiteCommand(
                    @"SELECT * FROM SERVICES_STATISTIC
                    WHERE start_of_statistic_collection <= @period
                        AND need_to_send = 1 ", Connection))
                {
                    // The cutoff uses the .NET local clock, not SQLite's datetime('now').
                    sqlCommand.Parameters.Add("@period", System.Data.DbType.DateTime).Value = DateTime.Now.AddHours(Settings.StatisticsSettings.ServicesStatisticSendInterval * -1);
                    using (var reader = sqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var item = new ServiceStatistic
                            {
                                ServiceStatisticId = reader.SafeValue<int>("service_statistic_id"),
                                ServiceStatisticType = reader.SafeValue<int>("serv_statistic_type_id"),
                                StartOfStatisticCollection = reader.SafeValue<DateTime>("start_of_statistic_collection"),
                                ServiceId = reader.SafeValue<int>("serv_id"),
                                ServiceGroupId = reader.SafeValue<int?>("serv_group_id"),
                                ButtonId = reader.SafeValue<int?>("button_id"),
                                IsMultiContext = reader.SafeValue<bool>("is_multi_context"),
                                NumberOfTransitions = reader.SafeValue<int>("number_of_transitions"),
                                NumberOfTransactions = reader.SafeValue<int>("number_of_transactions"),
                                LastSendDate = reader.SafeValue<DateTime?>("last_send_date"),
                                NeedToSend = reader.SafeValue<bool>("need_to_send")
                            };
                            // All columns are copied, including counters and NeedToSend, so the
                            // caller can send the rows and then pass them to
                            // MarkServiceStatisticsAsSend.
                            result.Add(item);
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Отмечает статистику услуги как отправленную
        /// </summary>
        /// <param name="serviceStatistics">Статистика услуга</param>
        public void MarkServiceStatisticsAsSend(List<ServiceStatistic> serviceStatistics)
        {
            // The integer ids are joined into one IN list so a single statement marks them all. A
            // null list makes Select throw ArgumentNullException before any SQL runs.
            var sql = "UPDATE SERVICES_STATISTIC " +
                "SET last_send_date = @last_send_date, " +
                "   need_to_send = 0 " +
                "WHERE service_statistic_id IN (" + serviceStatistics.Select(x => x.ServiceStatisticId).AggregatedStringWithSeparator(",") + ")";

            using (var command = new SQLiteCommand(sql, Connection))
            {
                // The send time comes from the .NET local clock, unlike MarkStatisticsAsSend,
                // which uses SQLite's clock.
                command.Parameters.Add("@last_send_date", System.Data.DbType.DateTime).Value = DateTime.Now;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Найти последнюю статистику услуги
        /// </summary>
        /// <param name="transitionFrom">Из чего был произведен переход в услугу</param>
        /// <param name="servId">ID услуги</param>
        /// <param name="buttonId">ID кнопки</param>
        /// <param name="servGroupId">ID группы услуг, из которой был произведен переход</param>
        /// <param name="isMultiContext">Признак многоуровневого контекста</param>
        /// <returns>Запись статистики или NULL</returns>
        private ServiceStatistic GetLastServiceStatistic(ServiceStatisticType transitionFrom, int servId, int? buttonId = null, int? servGroupId = null, bool isMultiContext = false)
        {
            // Nullable keys switch to IS NULL because = NULL never matches. Among pending matches,
            // the highest service_statistic_id is taken as the latest.
            var sql =
                @"SELECT * FROM SERVICES_STATISTIC WHERE serv_statistic_type_id = @serv_statistic_type_id
                       AND serv_id = @serv_id
                       AND button_id " + (buttonId.HasValue
                                                   ? @"= @button_id"
                                                   : @"IS NULL") + @"
                       AND serv_group_id " + (servGroupId.HasValue ? @"= @serv_group_id" : @"IS NULL") + @"
                       AND is_multi_context = @is_multi_context
                       AND need_to_send = 1 ORDER BY service_statistic_id DESC LIMIT 1";
            ServiceStatistic result = null;
            using (var sqlCommand = new SQLiteCommand(sql, Connection))
            {
                sqlCommand.Parameters.Add("@serv_statistic_type_id", System.Data.DbType.Int32).Value = (int)transitionFrom;
                sqlCommand.Parameters.Add("@serv_id", System.Data.DbType.Int32).Value = servId;
                // Absent ids are bound as DBNull; with the IS NULL form the SQL text does not
                // reference them.
                sqlCommand.Parameters.Add("@button_id", System.Data.DbType.Int32).Value = buttonId.HasValue
                                                                                               ? (object)buttonId
                                                                                               : DBNull.Value;
                sqlCommand.Parameters.Add("@serv_group_id", System.Data.DbType.Int32).Value = servGroupId.HasValue
                                                                                                  ? (object)servGroupId
                                                                                                  : DBNull.Value;
                sqlCommand.Parameters.Add("@is_multi_context", System.Data.DbType.Boolean).Value = isMultiContext;
                using (var reader = sqlCommand.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        // LIMIT 1 guarantees at most one row, so a single Read is enough.
                        reader.Read();
                        result = new ServiceStatistic
                        {
                            ServiceStatisticId = reader.SafeValue<int>("service_statistic_id"),
                            ServiceStatisticType =
                                reader.SafeValue<int>("serv_statistic_type_id"),
                            StartOfStatisticCollection =
                                reader.SafeValue<DateTime>("start_of_statistic_collection"),
                            ServiceId = reader.SafeValue<int>("serv_id"),
                            ServiceGroupId =
                                reader.SafeValue<int?>("serv_group_id"),
                            ButtonId = reader.SafeValue<int?>("button_id"),
                            IsMultiContext = reader.SafeValue<bool>("is_multi_context"),
                            NumberOfTransitions =
                                reader.SafeValue<int>("number_of_transitions"),
                            NumberOfTransactions =
                                reader.SafeValue<int>("number_of_transactions"),
                            LastSendDate =
                                reader.SafeValue<DateTime?>("last_send_date"),
                            NeedToSend = reader.SafeValue<bool>("need_to_send")
                        };
                    }
                }
            }
            // null tells AddServiceStatistic to insert a new row instead of incrementing.
            return result;
        }

        #endregion

        #endregion
    }
}
