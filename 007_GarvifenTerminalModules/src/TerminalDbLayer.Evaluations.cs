/*
 * Stores and reads the terminal's evaluation settings and counters, kiosk to-do items and kiosk
 * traffic totals in a local SQLite database through the shared Connection. Evaluation writes are
 * serialized on _terminalEvaluationsLocker. To-do and traffic work is serialized on _locker, and
 * rating cleanup on _billsHistoryLocker. To-dos and traffic follow an outbox pattern: rows are
 * written or changed locally, picked up while time_sent is NULL, stamped as sent, and later purged
 * once sent and older than a cutoff. Every method except the traffic ones runs its work through
 * ExecuteWithExceptionHandler.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.KioskToDo;
using Garvifen.BusinessObjects.СustomerRatings;
using Garvifen.Terminal.Modules.Helper;
using Utilities.Serialization;

namespace Garvifen.Terminal.Modules
{
    //tableName TERMINAL_EVALUATIONS_CONFIG
    //tableName TERMINAL_EVALUATIONS
    //tableName TERMINAL_EVALUATION_COUNT
    //tableName TO_DO_LISTS
    //tableName KIOSK_TRAFFIC

    internal partial class TerminalDbLayer
    {
        #region ResetTerminalEvaluationCounter

        /// <summary>
        /// Restarts the counting window for one rating type by writing the current local time as
        /// start_time and setting cient_interval_counter to zero. The passed config object is
        /// updated to match the row.
        /// </summary>
        public void ResetTerminalEvaluationCounter(TerminalEvaluationConfig evaluationConfig)
        {
            // запишем время старта и обнулим счетчик
            ExecuteWithExceptionHandler(() =>
            {
                lock (_terminalEvaluationsLocker)
                {
                    // This is a plain UPDATE, so when no TERMINAL_EVALUATION_COUNT row exists yet
                    // for this rating_type, nothing is written to the table. The in-memory config
                    // is still reset below.
                    const string query =
                        @"UPDATE TERMINAL_EVALUATION_COUNT   SET       start_time = @start_time,
                                   cient_interval_counter = 0   WHERE rating_type = @rating_type ";
                    // One timestamp is taken and used both for the row and for the object, so the
                    // stored and in-memory start times are identical.
                    var now = DateTime.Now;
                    using (var cmd = new SQLiteCommand(query, Connection))
                    {
                        cmd.Parameters.Add("@rating_type", DbType.Int32);
                        cmd.Parameters["@rating_type"].Value = evaluationConfig.RatingType;
                        cmd.Parameters.Add("@start_time", DbType.DateTime);
                        cmd.Parameters["@start_time"].Value = now;
                        cmd.ExecuteNonQuery();
                    }
                    // The object is changed only after ExecuteNonQuery returns. If the update
                    // throws, the caller's config keeps its old start time and counter.
                    evaluationConfig.StartTime = now;
                    evaluationConfig.CientIntervalCounter = 0;
                }
            });
        }

        #endregion

        #region UpdateConfig

        /// <summary>
        /// Writes a single evaluation config row while holding the evaluations lock. The helper it
        /// calls takes no lock of its own.
        /// </summary>
        public void UpdateEvaluationConfig(EvaluationConfig config)
        {
            ExecuteWithExceptionHandler(() =>
            {
                lock (_terminalEvaluationsLocker)
                {
                    UpdateEvaluationConfigInternal(config);
                }
            });
        }

        /// <summary>
        /// Replaces the whole TERMINAL_EVALUATIONS_CONFIG table with the given list. An empty list
        /// leaves the table empty.
        /// </summary>
        public void UpdateEvaluationConfig(List<EvaluationConfig> configs)
        {
            ExecuteWithExceptionHandler(() =>
            {
                lock (_terminalEvaluationsLocker)
                {
                    // The table is cleared first, so any rating type missing from the list is
                    // dropped rather than kept. The delete and each insert run here as separate
                    // statements under one lock.
                    using (var cmd = new SQLiteCommand("DELETE FROM TERMINAL_EVALUATIONS_CONFIG;", Connection))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    // Each config goes through the same REPLACE used by the single-item overload.
                    // Two entries that share a key therefore leave only the later one.
                    foreach (var config in configs)
                    {
                        UpdateEvaluationConfigInternal(config);
                    }
                }
            });
        }

        #endregion

        #region UpdateTerminalEvaluationCounter

        /// <summary>
        /// Persists the config's current counter and start time for its rating type. The row is
        /// created if it does not exist, unlike ResetTerminalEvaluationCounter, which only updates.
        /// </summary>
        public void UpdateTerminalEvaluationCounter(TerminalEvaluationConfig evaluationConfig)
        {
            ExecuteWithExceptionHandler(() =>
            {
                lock (_terminalEvaluationsLocker)
                {

                // If rating_type is a unique key, SQLite's REPLACE deletes the old row and inserts
                // a new one. start_time is therefore written too, from the config, which holds the
                // stored start time or the one just set.
                const string query =
                    @"REPLACE INTO TERMINAL_EVALUATION_COUNT (rating_type, cient_interval_counter, start_time)   VALUES (@rating_type, @cient_interval_counter, @start_time);";

                    // All three columns are written from the object, so the caller must have
                    // loaded or set StartTime first. Otherwise the default value in the config is
                    // stored.
                    using (var command = new SQLiteCommand(query, Connection))
                    {
                        command.Parameters.Add("@rating_type", DbType.Int32);
                        command.Parameters["@rating_type"].Value = evaluationConfig.RatingType;
                        command.Parameters.Add("@cient_interval_counter", DbType.String);
                        command.Parameters["@cient_interval_counter"].Value =
                            evaluationConfig.CientIntervalCounter;
                        command.Parameters.Add("@start_time", DbType.DateTime);
                        command.Parameters["@start_time"].Value = evaluationConfig.StartTime;
                        command.ExecuteNonQuery();
                    }
                }
            });
        }
        #endregion

        #region DeleteRating

        /// <summary>
        /// Purges ratings rated before the cutoff, but only those that already have a time_sent.
        /// Unsent ratings are kept whatever their age.
        /// </summary>
        public void DeleteRating(DateTime dateTime)
        {
            ExecuteWithExceptionHandler(() =>
            {
                // This method takes _billsHistoryLocker, not the evaluations lock, so it is
                // serialized only with other code holding that lock.
                lock (_billsHistoryLocker)
                {
                    // SQLite errors are logged to the event log as database errors, then rethrown
                    // wrapped in the module's own SqliteException with the original as inner
                    // exception.
                    try
                    {
                        const string query =
                            @"DELETE FROM RATINGS WHERE (rated_in < @time_occured) AND (time_sent IS NOT NULL)";
                        using (var cmd = new SQLiteCommand(query, Connection))
                        {
                            cmd.Parameters.Add("@time_occured", DbType.DateTime);
                            cmd.Parameters["@time_occured"].Value = dateTime;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (SQLiteException ex)
                    {
                        EventManager.AddToEventLog(Interfaces.Event.EventSource.Database,
                            Interfaces.Event.EventCode.DatabaseError, ex.Message);
                        throw new Interfaces.Exceptions.SqliteException(ex.Message, ex);
                    }
                }
            });
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Builds and runs the REPLACE for one evaluation config. Callers must already hold
        /// _terminalEvaluationsLocker, because this helper takes no lock itself.
        /// </summary>
        private void UpdateEvaluationConfigInternal(EvaluationConfig config)
        {
            const string query =
                @"REPLACE INTO TERMINAL_EVALUATIONS_CONFIG (rating_type, rating_sub_type, interval_between_clients, interval_by_days, is_enabled, config_data)
                  VALUES (@rating_type, @rating_sub_type, @interval_between_clients, @interval_by_days, @is_enabled, @config_data);";

            // The bound columns are rating type, subtype, client interval, day interval, enabled
            // flag and config data. Columns of the table not listed in the statement are not set
            // by it.
            using (var command = new SQLiteCommand(query, Connection))
            {
                command.Parameters.Add("@rating_type", DbType.Int32);
                command.Parameters["@rating_type"].Value = config.RatingType;
                command.Parameters.Add("@rating_sub_type", DbType.Int32);
                command.Parameters["@rating_sub_type"].Value = config.RatingSubType;
                command.Parameters.Add("@interval_between_clients", DbType.Int32);
                command.Parameters["@interval_between_clients"].Value = config.IntervalBetweenClients;
                command.Parameters.Add("@interval_by_days", DbType.Int32);
                command.Parameters["@interval_by_days"].Value = config.IntervalByDays;
                command.Parameters.Add("@is_enabled", DbType.Boolean);
                command.Parameters["@is_enabled"].Value = config.IsEnabled;
                // ConfigData is stored as a serialized string. ParseTerminalEvaluationConfig turns
                // it back into EvaluationSettings.
                command.Parameters.Add("@config_data", DbType.String);
                command.Parameters["@config_data"].Value =
                    config == null ? null : SerializationHelper.Serialize(config.ConfigData);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Parses TerminalEvaluationConfig from given reader
        /// </summary>
        private TerminalEvaluationConfig ParseTerminalEvaluationConfig(SQLiteDataReader reader)
        {
            // interval_by_days is read as nullable so that a missing value stays null, while only
            // a stored value below 1 is replaced.
            var intervalByDays = reader.SafeValue<int?>("interval_by_days");
            // IntervalBetweenClients falls back to 30 when the stored value is below 1. For
            // example, 0 or -5 becomes 30, and 45 stays 45.
            var intervalBetweenClients = reader.SafeValue<int>("interval_between_clients");
            // IntervalByDays keeps null as null, and a stored value below 1 becomes 3. For
            // example, 0 or -2 becomes 3, and 5 stays 5. A missing counter becomes 0, and a
            // missing start_time becomes DateTime.MinValue, which reads as a window that never
            // started.
            var config = new TerminalEvaluationConfig
            {
                RatingType = reader.SafeValue<int>("rating_type"),
                RatingSubType = reader.SafeValue<int?>("rating_sub_type"),
                //by default 30 sec
                IntervalBetweenClients = (intervalBetweenClients < 1) ? 30 : intervalBetweenClients,
                //by default 3 days
                IntervalByDays = (intervalByDays.HasValue && (intervalByDays.Value < 1)) ? 3 : intervalByDays,
                IsEnabled = reader.SafeValue<bool>("is_enabled"),
                ConfigData =
                    SerializationHelper.Deserialize<EvaluationSettings>(
                        reader.SafeValue<string>("config_data")),
                CientIntervalCounter = reader.SafeValue<int?>("cient_interval_counter") ?? 0,
                StartTime = reader.SafeValue<DateTime?>("start_time") ?? DateTime.MinValue,
            };
            return config;
        }

        /// <summary>
        /// Maps one RATINGS row to a TerminalEvaluation. rating_sub_type is the only nullable field
        /// read here.
        /// </summary>
        private TerminalEvaluation ParseRating(SQLiteDataReader reader)
        {
            var rating = new TerminalEvaluation
            {
                RatingId = reader.SafeValue<int>("rating_id"),
                RatingType = reader.SafeValue<int>("rating_type"),
                RatingSubType = reader.SafeValue<int?>("rating_sub_type"),
                Data = reader.SafeValue<string>("data"),
                ClientData = reader.SafeValue<string>("client_data"),
                RatedIn = reader.SafeValue<DateTime>("rated_in")
            };
            return rating;
        }

        #endregion

        #region GetKioskToDos

        /// <summary>
        /// Returns every to-do whose status is 0. These are the items still open on the kiosk. An
        /// empty list is returned when none match.
        /// </summary>
        public List<ToDoItem> GetKioskToDos()
        {
            return ExecuteWithExceptionHandler(() =>
            {
                const string query = @"SELECT 
    to_do_id
    ,message
    ,date_from
    ,date_to
    ,to_do_status_id
    ,user_id
    ,time_sent
FROM TO_DO_LISTS
WHERE to_do_status_id = 0";

                var result = new List<ToDoItem>();
                using (var command = new SQLiteCommand(query, Connection))
                using (var reader = command.ExecuteReader())
                    while (reader.HasRows && reader.Read())
                    {
                        result.Add(ParseToDoItem(reader));
                    }

                return result;
            });
        }

        /// <summary>
        /// Collects the ids of all to-dos not yet stamped as sent, whatever their status. This
        /// includes new items and changed items awaiting upload.
        /// </summary>
        public List<long> GetActiveKioskToDoIds()
        {
            return ExecuteWithExceptionHandler(() =>
            {
                const string query = @"SELECT 
    to_do_id
FROM TO_DO_LISTS
WHERE time_sent IS NULL";

                var result = new List<long>();
                using (var command = new SQLiteCommand(query, Connection))
                using (var reader = command.ExecuteReader())
                    while (reader.HasRows && reader.Read())
                    {
                        result.Add(reader.SafeValue<long>("to_do_id"));
                    }

                return result;
            });
        }

        /// <summary>
        /// Selects to-dos ready for upload: the status has moved off 0, UpdateKioskToDo has stamped
        /// updated_at, and MarkKioskToDoAsSent has not yet run.
        /// </summary>
        public List<ShortKioskToDoItem> GetToDosToSend()
        {
            return ExecuteWithExceptionHandler(() =>
            {
                const string query = @"SELECT 
    to_do_id
    ,message
    ,date_from
    ,date_to
    ,to_do_status_id
    ,user_id
    ,updated_at
    ,time_sent
FROM TO_DO_LISTS
WHERE to_do_status_id != 0
    AND updated_at IS NOT NULL
    AND time_sent IS NULL";

                var result = new List<ShortKioskToDoItem>();
                using (var command = new SQLiteCommand(query, Connection))
                using (var reader = command.ExecuteReader())
                    while (reader.HasRows && reader.Read())
                    {
                        // Only the id, status, user and updated_at, exposed as ExecutionTime, are
                        // kept in the short item, even though the query reads more columns.
                        result.Add(ParseShortKioskToDoItem(reader));
                    }

                return result;
            });
        }

        #endregion

        #region UpdateKioskToDo

        /// <summary>
        /// Records the user's action on a to-do: new status, user id and a local-time updated_at.
        /// Setting updated_at is what makes the row eligible for GetToDosToSend once the status is
        /// non-zero.
        /// </summary>
        public void UpdateKioskToDo(ToDoItem toDo)
        {
            ExecuteWithExceptionHandler(() =>
            {
                lock (_locker)
                {
                    // updated_at is set by SQLite in local time, not from the caller. time_sent is
                    // left untouched, so a row that was already sent is not queued again by this
                    // update alone.
                    const string query =
                        @"UPDATE TO_DO_LISTS
   SET 
        to_do_status_id = @to_do_status_id
        ,user_id = @user_id
        ,updated_at = DATETIME(CURRENT_TIMESTAMP, 'localtime')
WHERE to_do_id = @to_do_id";
                    using (var command = new SQLiteCommand(query, Connection))
                    {
                        command.Parameters.Add("@to_do_id", DbType.Int64);
                        command.Parameters["@to_do_id"].Value = toDo.ToDoId;
                        command.Parameters.Add("@user_id", DbType.Int64);
                        command.Parameters["@user_id"].Value = toDo.UserId;
                        command.Parameters.Add("@to_do_status_id", DbType.Byte);
                        command.Parameters["@to_do_status_id"].Value = toDo.ToDoStatusId;
                        command.ExecuteNonQuery();
                    }
                }
            });
        }

        #endregion

        #region MarkKioskToDoAsSent

        /// <summary>
        /// Stamps time_sent with the local time. This removes the item from GetToDosToSend and
        /// GetActiveKioskToDoIds, and makes it eligible for DeleteToDos.
        /// </summary>
        public void MarkKioskToDoAsSent(long toDoId)
        {
            ExecuteWithExceptionHandler(() =>
            {
                lock (_locker)
                {
                    const string query =
                        @"UPDATE TO_DO_LISTS
   SET 
        time_sent = DATETIME(CURRENT_TIMESTAMP, 'localtime')
WHERE to_do_id = @to_do_id";
                    using (var command = new SQLiteCommand(query, Connection))
                    {
                        command.Parameters.Add("@to_do_id", DbType.Int64);
                        command.Parameters["@to_do_id"].Value = toDoId;
                        command.ExecuteNonQuery();
                    }
                }
            });
        }

        #endregion

        #region UpsertKioskToDo

        /// <summary>
        /// Inserts or overwrites a to-do received as a KioskToDoItem. KioskTaskId is used as
        /// to_do_id.
        /// </summary>
        public void UpsertKioskToDo(KioskToDoItem toDo)
        {
            ExecuteWithExceptionHandler(() =>
            {
                lock (_locker)
                {
                    // updated_at and time_sent are not in the column list. If to_do_id is a unique
                    // key, REPLACE deletes the old row, so those columns lose their previous
                    // values and the item counts as unsent again.
                    const string query =
                        @"REPLACE INTO TO_DO_LISTS (to_do_id, message, date_from, date_to, to_do_status_id, user_id)
  VALUES (@to_do_id, @message, @date_from, @date_to, @to_do_status_id, @user_id);";
                    using (var command = new SQLiteCommand(query, Connection))
                    {
                        command.Parameters.Add("@to_do_id", DbType.Int64);
                        command.Parameters["@to_do_id"].Value = toDo.KioskTaskId;
                        command.Parameters.Add("@message", DbType.String);
                        command.Parameters["@message"].Value = toDo.Message;
                        command.Parameters.Add("@date_from", DbType.DateTime);
                        command.Parameters["@date_from"].Value = toDo.DateFrom;
                        command.Parameters.Add("@date_to", DbType.DateTime);
                        command.Parameters["@date_to"].Value = toDo.DateTo;
                        command.Parameters.Add("@to_do_status_id", DbType.Byte);
                        command.Parameters["@to_do_status_id"].Value = toDo.StatusId;
                        command.Parameters.Add("@user_id", DbType.Int64);
                        command.Parameters["@user_id"].Value = toDo.UserId;
                        command.ExecuteNonQuery();
                    }
                }
            });
        }

        #endregion

        #region DeleteToDos

        /// <summary>
        /// Purges to-dos whose time_sent is earlier than the cutoff. Items never sent have no
        /// time_sent and are never removed here.
        /// </summary>
        public void DeleteToDos(DateTime dateTime)
        {
            ExecuteWithExceptionHandler(() =>
            {
                lock (_locker)
                {
                    const string query = @"DELETE FROM TO_DO_LISTS WHERE (time_sent < @period) AND (time_sent IS NOT NULL)";
                    using (var cmd = new SQLiteCommand(query, Connection))
                    {
                        cmd.Parameters.Add("@period", DbType.DateTime);
                        cmd.Parameters["@period"].Value = dateTime;
                        cmd.ExecuteNonQuery();
                    }
                }
            });
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Maps a full TO_DO_LISTS row. time_sent is nullable because open items have not been
        /// sent. user_id is read as decimal.
        /// </summary>
        private ToDoItem ParseToDoItem(SQLiteDataReader reader)
        {

            return new ToDoItem
            {
                ToDoId = reader.SafeValue<long>("to_do_id"),
                Message = reader.SafeValue<string>("message"),
                DateFrom = reader.SafeValue<DateTime>("date_from"),
                DateTo = reader.SafeValue<DateTime>("date_to"),
                ToDoStatusId = reader.SafeValue<byte>("to_do_status_id"),
                UserId = reader.SafeValue<decimal>("user_id"),
                TimeSent = reader.SafeValue<DateTime?>("time_sent")
            };
        }

        /// <summary>
        /// Builds the upload form of a to-do. updated_at is read as non-nullable, which
        /// GetToDosToSend supports by filtering out rows where it is NULL.
        /// </summary>
        private ShortKioskToDoItem ParseShortKioskToDoItem(SQLiteDataReader reader)
        {
            return new ShortKioskToDoItem
            {
                ToDoId = reader.SafeValue<long>("to_do_id"),
                ToDoStatusId = reader.SafeValue<byte>("to_do_status_id"),
                UserId = reader.SafeValue<decimal>("user_id"),
                ExecutionTime = reader.SafeValue<DateTime>("updated_at"),
            };
        }

        #endregion

        #region UpdateTrafficByPeriod

        /// <summary>
        /// Sets the traffic total for one period, inserting the first row for that period or
        /// overwriting the existing one. Unlike most of this class, it is not wrapped in
        /// ExecuteWithExceptionHandler, so errors reach the caller directly.
        /// </summary>
        public void UpdateTrafficByPeriod(DateTime period, long value)
        {
            lock (_locker)
            {
                // Only the first matching id is taken because of LIMIT 1. The update then targets
                // that row by id rather than by period.
                const string checkQuery =
                    @"SELECT kiosk_traffic_id
                        FROM KIOSK_TRAFFIC
                        WHERE (period = @period)
                        LIMIT 1";

                // time_sent is cleared on update, so a period already sent is queued again with
                // its new value by GetTrafficToSend.
                const string updateQuery =
                    @"UPDATE KIOSK_TRAFFIC
                            SET value = @value,
                                time_sent = NULL
                        WHERE (kiosk_traffic_id = @kiosk_traffic_id)";

                const string insertQuery =
                    @"INSERT INTO KIOSK_TRAFFIC (period, value)
                            VALUES (@period, @value)";
                using (var checkCommand = new SQLiteCommand(checkQuery, Connection))
                {
                    checkCommand.Parameters.Add("@period", DbType.DateTime);
                    checkCommand.Parameters["@period"].Value = period;
                    using (var reader = checkCommand.ExecuteReader())
                    {
                        // Only one of the update or insert branches runs. A period is created with
                        // a NULL time_sent, so new and changed totals are both pending upload.
                        if (reader.HasRows)
                        {
                            reader.Read();
                            var trafficId = reader.SafeValue<int>("kiosk_traffic_id");
                            using (var updateCommand = new SQLiteCommand(updateQuery, Connection))
                            {
                                updateCommand.Parameters.Add("@kiosk_traffic_id", DbType.Int32);
                                updateCommand.Parameters["@kiosk_traffic_id"].Value = trafficId;
                                updateCommand.Parameters.Add("@value", DbType.Int64);
                                updateCommand.Parameters["@value"].Value = value;
                                updateCommand.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            using (var insertCommand = new SQLiteCommand(insertQuery, Connection))
                            {
                                insertCommand.Parameters.Add("@period", DbType.DateTime);
                                insertCommand.Parameters["@period"].Value = period;
                                insertCommand.Parameters.Add("@value", DbType.Int64);
                                insertCommand.Parameters["@value"].Value = value;
                                insertCommand.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region GetTrafficByPeriod

        /// <summary>
        /// Returns the stored traffic value for an exact period match, or 0 when no row exists. A
        /// missing period and a zero total therefore look the same.
        /// </summary>
        public int GetTrafficByPeriod(DateTime period)
        {
            lock (_locker)
            {
                const string query = @"SELECT value FROM KIOSK_TRAFFIC WHERE period = @period";
                var result = 0;
                using (var command = new SQLiteCommand(query, Connection))
                {
                    command.Parameters.Add("@period", DbType.DateTime);
                    command.Parameters["@period"].Value = period;
                    // When several rows share the period, only the first row the reader returns is
                    // used.
                    using (var reader = command.ExecuteReader())
                        if (reader.HasRows)
                        {
                            reader.Read();
                            result = reader.SafeValue<int>("value");
                        }
                }

                return result;
            }
        }

        #endregion

        #region GetTrafficToSend

        /// <summary>
        /// Returns the oldest unsent traffic row, by ascending kiosk_traffic_id, whose period is
        /// before the given one, or null when none is pending. Passing the current period keeps the
        /// period still being counted from being sent.
        /// </summary>
        public KioskTraffic GetTrafficToSend(DateTime period)
        {
            lock (_locker)
            {
                const string query =
                    @"SELECT *
                        FROM KIOSK_TRAFFIC
                        WHERE period < @period
                            AND time_sent IS NULL
                        ORDER BY kiosk_traffic_id ASC
                        LIMIT 1";
                KioskTraffic result = null;
                using (var command = new SQLiteCommand(query, Connection))
                {
                    command.Parameters.Add("@period", DbType.DateTime);
                    command.Parameters["@period"].Value = period;
                    using (var reader = command.ExecuteReader())
                        if (reader.HasRows)
                        {
                            reader.Read();
                            // Period is read with GetDateTime directly rather than SafeValue, so
                            // this line depends on the period column holding a value.
                            result = new KioskTraffic
                            {
                                KioskTrafficID = reader.SafeValue<int>("kiosk_traffic_id"),
                                Period = reader.GetDateTime(reader.GetOrdinal("period")),
                                Value = reader.SafeValue<int>("value")
                            };
                        }
                }

                return result;
            }
        }

        #endregion

        #region MarkTrafficAsSent

        /// <summary>
        /// Marks one traffic row as sent. This stamp uses SQLite's CURRENT_TIMESTAMP with no
        /// 'localtime' modifier, unlike the to-do stamps, so it is in UTC.
        /// </summary>
        public void MarkTrafficAsSent(int kioskTrafficId)
        {
            lock (_locker)
            {
                const string query =
                    @"UPDATE KIOSK_TRAFFIC
                        SET time_sent = CURRENT_TIMESTAMP
                            WHERE (kiosk_traffic_id = @kiosk_traffic_id)";
                using (var command = new SQLiteCommand(query, Connection))
                {
                    command.Parameters.Add("@kiosk_traffic_id", DbType.Int32);
                    command.Parameters["@kiosk_traffic_id"].Value = kioskTrafficId;
                    command.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region DeleteTraffic
        /// <summary>
        /// Removes one traffic row by id, whether or not it was sent.
        /// </summary>
        public void DeleteTraffic(int kioskTrafficId)
        {
            lock (_locker)
            {
                const string query =
                    @"DELETE FROM KIOSK_TRAFFIC WHERE (kiosk_traffic_id = @kiosk_traffic_id)";
                using (var command = new SQLiteCommand(query, Connection))
                {
                    command.Parameters.Add("@kiosk_traffic_id", DbType.Int32);
                    command.Parameters["@kiosk_traffic_id"].Value = kioskTrafficId;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Purges sent traffic rows by their period, not by time_sent, keeping any unsent row
        /// regardless of age.
        /// </summary>
        public void DeleteTraffic(DateTime dateTime)
        {
            lock (_locker)
            {
                const string query =
                    @"DELETE FROM KIOSK_TRAFFIC WHERE (period < @period) AND (time_sent IS NOT NULL)";
                using (var cmd = new SQLiteCommand(query, Connection))
                {
                    cmd.Parameters.Add("@period", DbType.DateTime);
                    cmd.Parameters["@period"].Value = dateTime;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }
}
