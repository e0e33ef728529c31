/*
 * Records bill movements, reads payouts, bills and cassettes, moves bills between cassettes, keeps
 * a cache of validation responses in SQLite, and reopens the database connection.
 * AddBillToMoveHistory folds repeated movements of one kind into a single counter row and may also
 * write an event-log entry. The Get*FromCommand readers turn an already prepared command into
 * objects, and GetBillsForPayout and GetCassette supply those commands. AddBillsFromLastCass and
 * MarkBillsAsMovedToNewCassette pass one transaction between them, and the caller commits it.
 * GetCachedRequest and SaveCachedRequest both build a cache key from the request's properties with
 * GetKeyFromVars.
 */
using log4net;
using Garvifen.BusinessObjects.Media;
using Garvifen.Terminal.Modules.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Service;
using Utilities;
using Garvifen.BusinessObjects.Payouts;
using Interfaces.Event;

namespace Garvifen.Terminal.Modules
{
    partial class TerminalDbLayer
    {
        /// <summary>
        /// Adds count bills of one denomination to the history row for the current cassette,
        /// partial encashment and move type, or creates that row. For example, calls with (100, 2)
        /// and then (100, 3) on the same cassette leave one row with count 5. The work runs under
        /// _locker so the update-then-insert pair cannot interleave with another call.
        /// </summary>
        public void AddBillToMoveHistory(decimal denom, int count, BillMoveType billMoveType = BillMoveType.FromUser)
        {
            lock(_locker)
            {
                // Both ids are read once so that the event text and the SQL use the same values.
                var cassId = LastOpenCassetteId;
                var partialEncashId = LastPartialEncashId;

                // Если это событие мы хотим посылать в событийку
                if(BillMoveTypesToSendToEventLog.TryGetValue(billMoveType, out var eventCode))
                {
                    // The event text records the same keys that select the history row.
                    AddToEventLogSafe(
                        EventSource.Encashment,
                        eventCode,
                        $"denom={denom};count={count};cassId={cassId};lastPartialEncashId={partialEncashId};");
                }

                // SQL "=" is never true against NULL, so the IS NULL branch is what matches rows
                // that have no partial encashment. Resetting time_send to NULL marks the row as
                // changed since it was last sent.
                const string updateSql =    @"UPDATE PAYOUT_BILLS_MOVE_HISTORY SET count = count + @count    ,updated_at = datetime('now', 'localtime')   ,time_send = NULL WHERE cass_id = @cass_id       AND ((@last_partial_encashment_id IS NULL AND last_partial_encashment_id IS NULL)            OR (last_partial_encashment_id = @last_partial_encashment_id))   AND denomination = @denom   AND move_type_id = @move_type_id ";
                const string insertSql = @"INSERT INTO PAYOUT_BILLS_MOVE_HISTORY (cass_id, last_partial_encashment_id, denomination, count, move_type_id, updated_at) VALUES (@cass_id, @last_partial_encashment_id, @denom, @count, @move_type_id, datetime('now', 'localtime'))";

                using (var cmd = new SQLiteCommand(Connection))
                {
                    cmd.CommandText = updateSql;

                    cmd.Parameters.AddWithValue("@cass_id", cassId);
                    // A null partial-encashment id is bound as DBNull so it reaches the IS NULL
                    // branch of the update.
                    cmd.Parameters.Add("@last_partial_encashment_id", DbType.Int64).Value = partialEncashId ?? (object) DBNull.Value;
                    cmd.Parameters.AddWithValue("@denom", denom);
                    cmd.Parameters.AddWithValue("@count", count);
                    cmd.Parameters.AddWithValue("@move_type_id", (int)billMoveType);

                    // No matching row was updated, so this is the first move of this kind. The
                    // insert reuses the parameters already bound.
                    if(cmd.ExecuteNonQuery() == 0)
                    {
                        cmd.CommandText = insertSql;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }


        /// <summary>
        /// Заполняет объект базовыми данными из курсора
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        private Payout GetPayoutFromCommand(SQLiteCommand cmd)
        {
            // Returns null when the command yields no rows.
            Payout po = null;
            using(var dr = cmd.ExecuteReader())
            {
                if(dr.HasRows)
                {
                    // Only the first row is read, and any further rows are ignored.
                    dr.Read();

                    const string COL_CASSID = "cass_id";
                    // A cass_id of 0 produces a payout with no Cassette object instead of a
                    // cassette with id 0.
                    var cassid = dr.SafeValue<long>(COL_CASSID);

                    po = new Payout()
                    {
                        PayoutId = dr.SafeValue<long>("payout_id"),
                        TimeOpened = dr.SafeValue<DateTime>("time_opened"),
                        StatusCodeId = dr.SafeValue<int>("status_code_id"),
                        ServiceId = dr.SafeValue<int>("serv_id"),
                        Properties = dr.SafeValue<string>("properties"),
                        NcpId = dr.SafeValue<int>("ncp_id"),
                        PayoutAmount = dr.SafeValue<decimal>("payout_amount"),
                        DispensedAmount = dr.SafeValue<decimal>("dispensed_amount"),
                        Cassette = cassid == 0 ? null : new Cassette()
                        {
                            CassetteID = cassid,
                        },
                        TimeClosed = dr.SafeValue<DateTime?>("time_closed"),
                        TimeSent = dr.SafeValue<DateTime?>("time_sent"),
                    };
                }
            }
            return po;
        }


        /// <summary>
        /// Заполняет объект купюры из подготовленного курсора
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        private IEnumerable<PayoutBillInfo> GetPayoutBillsFromCommand(SQLiteCommand cmd)
        {
            // Returns an empty list rather than null when there are no rows.
            var items = new List<PayoutBillInfo>();
            using(var dr = cmd.ExecuteReader())
            {
                if(dr.HasRows)
                {
                    while(dr.Read())
                    {
                        // Each row is one physical bill, so BillsCount is always 1.
                        var bill = new PayoutBillInfo()
                        {
                            BillId = dr.SafeValue<long>("bill_id"),
                            PayoutID = dr.SafeValue<long>("payout_id"),
                            CassId = dr.SafeValue<long>("cass_id"),
                            Denomination = dr.SafeValue<decimal>("denomination"),
                            BillsCount = 1,
                        };
 
                        items.Add(bill);
                    }
                }
            }
            return items;
        }


        /// <summary>
        /// Заполняет объект кассеты из подготовленного курсора
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        private Cassette GetCassetteFromCommand(SQLiteCommand cmd)
        {
            // Returns null when no row matches.
            Cassette cass = null;
            using(var dr = cmd.ExecuteReader())
            {
                if(dr.HasRows)
                {
                    dr.Read();
                    cass = new Cassette
                    {
                        CassetteID = dr.SafeValue<long>("cass_id"),
                        TimeInstalled = dr.SafeValue<DateTime>("time_installed"),
                        TimeRemoved = dr.SafeValue<DateTime?>("time_removed"),
                        Capacity = dr.SafeValue<int>("capacity"),
                        RemovedBy = dr.SafeValue<int?>("removed_by"),
                    };
                }
            }
            return cass;
        }


        /// <summary>
        /// Возвращает купюры для указанного payoutId
        /// </summary>
        /// <param name="payoutId"></param>
        /// <returns></returns>
        private IEnumerable<PayoutBillInfo> GetBillsForPayout(Int64 payoutId)
        {
            // The reader fills a list before the command is disposed, so the result stays usable
            // after this method returns.
            using(var cmd = new SQLiteCommand("SELECT * FROM BILLS WHERE payout_id = @payout_id ORDER BY bill_id ASC", Connection))
            {
                cmd.Parameters.Add("@payout_id", DbType.Int64).Value = payoutId;
                return GetPayoutBillsFromCommand(cmd);
            }
        }

        /// <summary>
        /// Возвращает указанную кассету, не важно открытая или закрытая
        /// </summary>
        /// <param name="cassId"></param>
        /// <returns></returns>
        private Cassette GetCassette(Int64 cassId)
        {
            using(var cmd = new SQLiteCommand("SELECT * FROM CASSETTES WHERE (cass_id = @cass_id)", Connection))
            {
                cmd.Parameters.Add("@cass_id", DbType.Int64).Value = cassId;
                return GetCassetteFromCommand(cmd);
            }
        }

        /// <summary>
        /// Помещает купюры из последней закрытой кассеты в кассету, которая сейчас стоит.
        /// </summary>
        /// <param name="lastClosedCassId"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        private SQLiteTransaction AddBillsFromLastCass(Int64 lastClosedCassId, SQLiteTransaction transaction = null)
        {
            // A missing transaction is started here and then returned, so the caller owns the
            // commit or rollback.
            if(transaction == null)
            {
                transaction = Connection.BeginTransaction();
            }

            // The target is the cassette that is open now, while the source is the closed one
            // passed in.
            var newCasId = LastOpenCassetteId;

            // Добавляем в новую кассету купюры которые лежат в последней закрытой кассете
            using(var addCommandCass
                = new SQLiteCommand(@"INSERT INTO BILLS (pay_id, cass_id, denomination, time_stacked, fake, bill_type_id, is_in_payout, parent_bill_id) SELECT 0, @new_cass_id, denomination, strftime('%Y-%m-%d %H:%M:%f', 'now'), fake, bill_type_id, is_in_payout, bill_id FROM BILLS WHERE cass_id = @cass_id AND is_in_payout = 1 AND payout_time IS NULL AND payout_id IS NULL ORDER BY bill_id ASC", Connection, transaction))
            {
                // Copies every bill that is still marked as held for payout and was never paid
                // out. Each copy gets pay_id 0 and a new stack time, SQLite's 'now' in UTC with
                // fractional seconds. parent_bill_id points back to the original bill. This must
                // run before MarkBillsAsMovedToNewCassette, because that method clears
                // is_in_payout and this filter would then match nothing.
                addCommandCass.Parameters.Add("@cass_id", DbType.Int64).Value = lastClosedCassId;
                addCommandCass.Parameters.Add("@new_cass_id", DbType.Int64).Value = newCasId;
                addCommandCass.ExecuteNonQuery();
            }

            return transaction;
        }

        /// <summary>
        /// Помечает купюры в старой кассете как перемещенные
        /// </summary>
        /// <param name="lastClosedCassId"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        private SQLiteTransaction MarkBillsAsMovedToNewCassette(Int64 lastClosedCassId, SQLiteTransaction transaction = null)
        {
            // As in AddBillsFromLastCass, a transaction is opened here only when none is passed
            // in, and the caller must commit it.
            if(transaction == null)
            {
                transaction = Connection.BeginTransaction();
            }

            // update из старой на 0.
            using(var updateCommandCass
                = new SQLiteCommand(@"UPDATE BILLS 
                 SET is_in_payout = 0
                 WHERE bill_id IN (SELECT bill_id FROM BILLS
                  WHERE cass_id = @cass_id AND is_in_payout = 1 AND payout_time IS NULL
                  AND payout_id IS NULL
                  ORDER BY bill_id ASC)"
                    , Connection, transaction))
            {
                // Uses the same filter as the copy step, so exactly the bills that were copied
                // lose is_in_payout and cannot be copied again.
                updateCommandCass.Parameters.Add("@cass_id", DbType.Int64).Value = lastClosedCassId;
                updateCommandCass.ExecuteNonQuery();
            }
            return transaction;
        }

        public void ClearCachedRequests()
        {
            lock(_locker)
            {
                // Empties the whole cache table, including entries that have not expired.
                using(var cmd = new SQLiteCommand($"DELETE FROM {Constants.CACHED_REQUESTS_TNAME}", Connection))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the cached response for the service, request type and language, or null when
        /// there is no live entry, no row matches, or reading fails. Errors are logged and not
        /// thrown.
        /// </summary>
        public OutValidateArgs GetCachedRequest(InValidateArgs validateArgs)
        {
            try
            {
                // Expired rows are filtered out here. Sorting key_vars descending with NULL read
                // as '' puts the rows that need a key check first, so an entry without key vars is
                // reached only as the fallback.
                const string sql = 
                    
$@"SELECT key_vars, key, out_validate_args FROM 
   {Constants.CACHED_REQUESTS_TNAME} WHERE 
   {Constants.COL_SERVID} = @{Constants.COL_SERVID} and 
   {Constants.COL_REQUESTTYPE} = @{Constants.COL_REQUESTTYPE} and 
   {Constants.COL_CURRLANGUAGE} = @{Constants.COL_CURRLANGUAGE} and 
   {Constants.COL_EXPIRATIONDATE}  > DATETIME('now', 'localtime') order by ifnull(key_vars, '') desc 
";

                using(var cmd = new SQLiteCommand(sql, Connection))
                {
                    cmd.Parameters.Add($"@{Constants.COL_SERVID}", DbType.Int32).Value = validateArgs.ServiceID;
                    cmd.Parameters.Add($"@{Constants.COL_REQUESTTYPE}", DbType.String).Value = validateArgs.RequestType;
                    cmd.Parameters.Add($"@{Constants.COL_CURRLANGUAGE}", DbType.String).Value = validateArgs.CurrentLanguage;

                    using(var dr = cmd.ExecuteReader())
                    {
                        // An empty result returns null before the loop runs.
                        if(!dr.HasRows)
                        {
                            return null;
                        }

                        while(dr.Read())
                        {
                            // A NULL key_vars is read as an empty string, and such a row matches
                            // any request.
                            var keyVars = dr.IsDBNull(dr.GetOrdinal(Constants.COL_KEYVARS))
                                ? string.Empty
                                : dr.GetString(dr.GetOrdinal(Constants.COL_KEYVARS));

                            var key = Convert.ToString(dr[Constants.COL_KEY]);
                            // A row is taken when it has no key vars, or when its stored key
                            // equals the key rebuilt from this request's properties. For example,
                            // key_vars "acc;sum" with props {acc=5, sum=10} gives "acc=5;sum=10;",
                            // which must equal the stored key.
                            if(!(string.IsNullOrEmpty(keyVars) || !string.IsNullOrEmpty(key) && key.Equals(GetKeyFromVars(keyVars, validateArgs.Props))))
                            {
                                continue;
                            }

                            // The first accepted row wins, and its blob is read in full and
                            // deserialized.
                            return Archiver.Serializer.ExtractObject<OutValidateArgs>(
                                GetBytes(dr, Constants.COL_OUTVALIDATEARGS));
                        }
                    }
                }
                    
            }
            catch(Exception ex)
            {
                Logger.Error("Ошибка при получении закешированных запросов", ex);
            }

            return null;
        }

        /// <summary>
        /// Deletes expired rows and then inserts the new entry, so the table does not grow with
        /// dead rows. Failures are logged and not thrown.
        /// </summary>
        public void SaveCachedRequest(
            InValidateArgs inValidateArgs,
            OutValidateArgs outValidateArgs)
        {
            try
            {
                using(var cmd = new SQLiteCommand(
                    $"DELETE FROM {Constants.CACHED_REQUESTS_TNAME} WHERE {Constants.COL_EXPIRATIONDATE} <  DATETIME('now', 'localtime') "
                    , Connection))
                {
                    cmd.ExecuteNonQuery();
                }

                using(var cmd = new SQLiteCommand($@"INSERT INTO {Constants.CACHED_REQUESTS_TNAME} 
({Constants.COL_SERVID}, 
{Constants.COL_REQUESTTYPE}, 
{Constants.COL_CURRLANGUAGE}, 
{Constants.COL_KEYVARS}, 
{Constants.COL_KEY}, 
{Constants.COL_OUTVALIDATEARGS}, 
{Constants.COL_EXPIRATIONDATE}) VALUES 
(@{Constants.COL_SERVID}, 
@{Constants.COL_REQUESTTYPE}, 
@{Constants.COL_CURRLANGUAGE}, 
@{Constants.COL_KEYVARS}, 
@{Constants.COL_KEY}, 
@{Constants.COL_OUTVALIDATEARGS}, 
@{Constants.COL_EXPIRATIONDATE})", Connection))
                {
                    cmd.Parameters.Add($"@{Constants.COL_SERVID}", DbType.Int32).Value = inValidateArgs.ServiceID;
                    cmd.Parameters.Add($"@{Constants.COL_REQUESTTYPE}", DbType.String).Value = inValidateArgs.RequestType;
                    cmd.Parameters.Add($"@{Constants.COL_CURRLANGUAGE}", DbType.String).Value = inValidateArgs.CurrentLanguage;
                    cmd.Parameters.Add($"@{Constants.COL_KEYVARS}", DbType.String).Value = outValidateArgs.СacheKeyVars;
                    cmd.Parameters.Add($"@{Constants.COL_EXPIRATIONDATE}", DbType.DateTime).Value = outValidateArgs.СacheExpirationDate;
                    // The key is built from the request's properties only when the response names
                    // key vars, and is NULL otherwise. That NULL pairs with the empty-key-vars
                    // fallback in GetCachedRequest.
                    cmd.Parameters.Add($"@{Constants.COL_KEY}", DbType.String).Value = 
                        !string.IsNullOrEmpty(outValidateArgs.СacheKeyVars) 
                            ? GetKeyFromVars(outValidateArgs.СacheKeyVars, inValidateArgs.Props)
                            : null;

                    var arg = new Archiver.Serializer<OutValidateArgs>().WriteObject(outValidateArgs);
                    // The blob length is passed with the parameter so the whole serialized array
                    // is bound.
                    cmd.Parameters.Add($"@{Constants.COL_OUTVALIDATEARGS}", DbType.Binary, arg.Length).Value = arg;

                    cmd.ExecuteNonQuery();
                }

            }
            catch(Exception e)
            {
                Logger.Error("Ошибка при сохраненнии закешированного запроса", e);
            }
        }

        /// <summary>
        /// Builds "name=value;" for each name in keyVars that props contains, in keyVars order. For
        /// example, "a;b;c" with props {a=1, c=3} gives "a=1;c=3;", and names that props lacks are
        /// dropped.
        /// </summary>
        private string GetKeyFromVars(string keyVars, Dictionary<string, string> props)
            =>
                keyVars.Split(';')
                    .Where(props.ContainsKey)
                    .Aggregate(string.Empty, 
                              (current, s) => current + $"{s}={props[s]};");

        /// <summary>
        /// Reads a BLOB column in 2048-byte chunks until GetBytes returns 0. For a 5000-byte value
        /// the reads return 2048, 2048, 904 and then 0.
        /// </summary>
        private byte[] GetBytes( SQLiteDataReader reader, string fieldName)
        {
            const int CHUNK_SIZE = 2 * 1024;
            byte[] buffer = new byte[CHUNK_SIZE];
            long bytesRead = 0;

            using (var ms = new System.IO.MemoryStream())
            {
                long fieldOffset = 0;
                while ((bytesRead = reader.GetBytes(reader.GetOrdinal(fieldName), fieldOffset, buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, (int)bytesRead);
                    // The offset moves forward by the number of bytes actually read, so no chunk
                    // is read twice.
                    fieldOffset += bytesRead;
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Восстановление пароля БД
        /// </summary>
        public void RestoreDatabasePassword()
        {
            // Runs under _connectionLocker. It disposes any current connection and opens a new one
            // from _connectionString. If opening fails, the error is only logged and _connection
            // may be left unusable.
            lock (_connectionLocker)
            {
                if (Connection != null)
                {
                    Connection.Dispose();
                    _connection = null;
                }
                if (_connection == null)
                {
                    try
                    {
                        _connection = new SQLiteConnection(_connectionString);
                        _connection.Open();
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e.Message);
                    }
                }
            }
        }
    }
}
