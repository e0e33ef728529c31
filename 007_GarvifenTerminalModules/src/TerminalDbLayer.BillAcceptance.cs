/*
 * Data-access code over a shared SQLite Connection for ad data, bill-acceptance settings, a
 * bill-return history queue, service button hashes and cash balance snapshots. Return history and
 * snapshots share one lifecycle: rows are inserted without a time_sent value, read back by the
 * ToSend methods, stamped by the MarkAsSent overloads, and only stamped rows older than a cutoff
 * can be deleted. Bill-acceptance settings are replaced as a whole inside a transaction, after
 * which BillAcceptInfosUtpdated is raised so listeners can reread them through CanAcceptBill,
 * GetAcceptedBills and GetBanknoteRouting. Many methods wrap their work in
 * ExecuteWithExceptionHandler, and several also catch, log and return a fallback value. Snapshot
 * reads go through ParseCashBalanceSnapshot, which attaches denomination lists through
 * LoadDenominationsForSnapshot.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Interfaces.DB;
using Interfaces.Event;
using Interfaces.Exceptions;
using log4net;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Ad;
using Garvifen.BusinessObjects.Bills;
using Garvifen.BusinessObjects.CashBalance;
using Garvifen.BusinessObjects.Certificates;
using Garvifen.BusinessObjects.Details;
using Garvifen.BusinessObjects.Event;
using Garvifen.BusinessObjects.Media;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Payouts;
using Garvifen.Terminal.Modules.Helper;
using Utilities.ExtensionHelpers;


#endregion
//--------------------------------------------------------------------
namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer
    {
        /// <summary>
        /// Inner-joins AdData to MULTIMEDIA and builds one AdData per joined row, with the joined
        /// multimedia columns as its Image. An ad row whose MultimediaId has no matching MULTIMEDIA
        /// row is dropped by the join. Nothing here catches exceptions, so they reach the caller.
        /// </summary>
        private List<AdData> GetAdsData(List<int> adIds)
        {
            // The ids are ints, so the IN list holds only digits, commas and minus signs; for
            // example, [3, 7] becomes "3,7" and the filter reads AdId IN (3,7).
            string adIdsStr = string.Join(",", adIds.Select(x => x.ToString()).ToArray());
            string readAdData = @"SELECT a.AdDataId
                       , a.AdId
                       , a.AdPlace
                       , a.MultimediaId
                       , a.AdActionType
                       , a.MultimediaId
                       , a.AdActionParams
                       , a.AdTime
                       , m.multimedia_id
                       , m.multimedia_type_id
                       , m.multimedia_catalog
                       , m.multimedia_md5
                       , m.multimedia_name
                FROM     [AdData] AS a,
                         [MULTIMEDIA] m
                WHERE    m.multimedia_id = a.MultimediaId
                AND      AdId IN (" + adIdsStr + ")";

            var result = new List<AdData>();

            using (var comm = new SQLiteCommand(readAdData, Connection))
            {
                using (SQLiteDataReader rdr = comm.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // AdPlace and AdActionType are stored as integers and cast straight to
                        // their enums.
                        AdData adData = new AdData
                        {
                            AdDataId = rdr.SafeValue<int>("AdDataId"),
                            AdId = rdr.SafeValue<int>("AdId"),
                            AdPlace = (AdPlace)rdr.SafeValue<int>("AdPlace"),
                            AdActionType = (AdActionType)rdr.SafeValue<int>("AdActionType"),
                            AdActionParams = rdr.SafeValue<string>("AdActionParams"),
                            AdTime = rdr.SafeValue<int>("AdTime"),
                            Image = new TerminalMultimedia
                            {
                                MultimediaId = rdr.SafeValue<decimal>("multimedia_id"),
                                MultimediaTypeId = rdr.SafeValue<decimal>("multimedia_type_id"),
                                MultimediaCatalog = rdr.SafeValue<string>("multimedia_catalog"),
                                MultimediaMd5 = rdr.SafeValue<string>("multimedia_md5"),
                                MultimediaName = rdr.SafeValue<string>("multimedia_name")
                            }
                        };

                        result.Add(adData);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// isExceptable picks one of two disjoint sets. true returns only rows with is_exceptable =
        /// 1; false returns every other row, NULL included. Between them, the two calls cover every
        /// AdServices row for the given ids.
        /// </summary>
        private List<AdService> GetAdsServices(List<int> adIds, bool isExceptable = false)
        {
            // The ids are joined the same way as in GetAdsData, so [3, 7] yields IN (3,7).
            string adIdsStr = string.Join(",", adIds.Select(x => x.ToString()).ToArray());
            string readAdData = @"SELECT AdId
                       , ServiceId
                FROM     [AdServices]
                WHERE    AdId IN (" + adIdsStr + ") " + (isExceptable ? "AND is_exceptable = 1" : "AND (is_exceptable IS NULL OR is_exceptable <> 1)");

            var result = new List<AdService>();

            using (var comm = new SQLiteCommand(readAdData, Connection))
            {
                using (SQLiteDataReader rdr = comm.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        AdService adService = new AdService
                        {
                            AdId = rdr.SafeValue<int>("AdId"),
                            ServiceId = rdr.SafeValue<int>("ServiceId")
                        };

                        result.Add(adService);
                    }
                }
            }

            return result;
        }

        #region BillAcceptInfo
        /// <summary>
        /// Replaces the whole BILL_ACCEPT_INFO table in one transaction: the delete comes first,
        /// then one insert for each info, so no old row survives a successful call. The return
        /// value is the sum of rows inserted. Any exception is logged and yields 0.
        /// </summary>
        public int UpdateBillAcceptInfos(List<BillAcceptInfo> infos)
        {
            try
            {
                return ExecuteWithExceptionHandler<int>(() =>
                {
                    using (var transaction = Connection.BeginTransaction())
                    {
                        //уділяємо старую інформацію
                        using (var cmd = new SQLiteCommand("DELETE FROM BILL_ACCEPT_INFO", Connection, transaction))
                        {
                            cmd.ExecuteNonQuery();
                        }

                        int affectedRows = 0;
                        
                        if (infos != null)
                        {
                            // One command object is reused for every info; its parameters are
                            // filled again on each pass before it executes.
                            using (var cmd = new SQLiteCommand("INSERT INTO BILL_ACCEPT_INFO(denomination,can_accept, save_in_payout) VALUES(@denomination, @canAccept, @save_in_payout);", Connection, transaction))
                            {
                                foreach (var info in infos)
                                {
                                    cmd.Parameters.AddWithValue("@denomination", info.Denomination);
                                    cmd.Parameters.AddWithValue("@canAccept", info.Allowed);
                                    cmd.Parameters.AddWithValue("@save_in_payout", info.SaveInPayout);
                                    affectedRows += cmd.ExecuteNonQuery();
                                }
                            }
                        }

                        transaction.CheckAndCommit(true);
                        // This runs only after CheckAndCommit, inside the transaction's using
                        // block. If any earlier step throws, neither the commit call nor the event
                        // is reached.
                        OnBillAcceptInfosUtpdated();
                        return affectedRows;
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                return 0;
            }
        }

        /// <summary>
        /// Permissive by default. A denomination is refused only when its row has a can_accept
        /// value that converts to false. For example, with only (500, can_accept 0) stored, 100
        /// yields true and 500 yields false. Any exception is logged and also yields true.
        /// </summary>
        public bool CanAcceptBill(decimal denomination)
        {
            try
            {
                return ExecuteWithExceptionHandler<bool>(() =>
                {
                    using (var cmd = new SQLiteCommand("select can_accept from BILL_ACCEPT_INFO where denomination=@denomination;", Connection))
                    {
                        cmd.Parameters.AddWithValue("@denomination", denomination);
                        // Whenever the converted scalar is null, such as when no row matches, the
                        // result falls back to true.
                        return cmd.ExecuteScalar().SafeObjValue<bool?>() ?? true;
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                return true;
            }
        }

        /// <summary>
        /// Returns the denominations whose can_accept is 1.
        /// </summary>
        public List<int> GetAcceptedBills()
        {
            // The list is created outside the lambda, so the catch returns whatever rows were read
            // before a failure rather than an empty list.
            var bills = new List<int>();
            try
            {
                return ExecuteWithExceptionHandler<List<int>>(() =>
                {
                    using (var cmd = new SQLiteCommand("SELECT denomination FROM BILL_ACCEPT_INFO WHERE can_accept=1", Connection))
                    {
                        using (var rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                var denomination = rdr.SafeValue<int>("denomination");
                                bills.Add(denomination);
                            }
                        }
                    }
                    return bills;
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                return bills;
            }
        }

        /// <summary>
        /// Maps each accepted denomination to whether save_in_payout equals 1. This method does not
        /// go through ExecuteWithExceptionHandler; failures are logged and the dictionary is
        /// returned as filled so far. For example, rows (100, 1) and (200, NULL) give {100: true,
        /// 200: false}.
        /// </summary>
        public Dictionary<int, bool> GetBanknoteRouting()
        {
            var billRouting = new Dictionary<int, bool>();

            try
            {
                using (var cmd = new SQLiteCommand("SELECT denomination, save_in_payout FROM BILL_ACCEPT_INFO WHERE can_accept=1", Connection))
                {
                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            var denomination = rdr.SafeValue<int>("denomination");
                            // NULL and any value other than 1 count as false.
                            var save_in_payout = (rdr.SafeValue<int?>("save_in_payout") ?? 0) == 1;
                            // Dictionary.Add throws on a repeated denomination; the catch below
                            // then returns the entries added before it.
                            billRouting.Add(denomination, save_in_payout);
                        }
                    }
                }
                return billRouting;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                return billRouting;
            }
        }

        /// <summary>
        /// Counts all BILL_ACCEPT_INFO rows, whatever their can_accept value. A null scalar or an
        /// exception yields 0.
        /// </summary>
        public int BillAcceptInfosCuont
        {
            get
            {
                try
                {
                    return ExecuteWithExceptionHandler<int>(() =>
                    {
                        using (var cmd = new SQLiteCommand("SELECT COUNT(*) as Count FROM[BILL_ACCEPT_INFO]", Connection))
                        {
                            return cmd.ExecuteScalar().SafeObjValue<int?>() ?? 0;
                        }
                    });

                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                    return 0;
                }
            }
        }
        #endregion
        
        /// <summary>
        /// Records one returned bill. No time_sent value is supplied, so the row is picked up by
        /// GetReturnBillToHistoryToSend until it is marked as sent.
        /// </summary>
        public void AddReturnBillToHistory(long cassId,
                                           long? payId,
                                           int? denom,
                                           DateTime? returnedAt = null)
        {
            ExecuteWithExceptionHandler(
                    () =>
                    {
                        using (var cmd = new SQLiteCommand(
                                   @"INSERT INTO BILLS_RETURN_HISTORY (denomination, returned_at, cass_id, pay_id) 
                              VALUES(@denomination, @returned_at, @cass_id, @pay_id);", Connection))
                        {
                            cmd.Parameters.AddWithValue("@denomination", denom);
                            // When no time is given, the local DateTime.Now is used, which matches
                            // the local-time stamps that the MarkAsSent methods write.
                            cmd.Parameters.AddWithValue("@returned_at", returnedAt ?? DateTime.Now);
                            cmd.Parameters.AddWithValue("@cass_id", cassId);
                            // payId goes through ForceNullIfDefault before binding; denom is bound
                            // as given, null included.
                            cmd.Parameters.AddWithValue("@pay_id", payId.ForceNullIfDefault());
                            cmd.ExecuteNonQuery();
                        }
                    }
            );
        }

        /// <summary>
        /// Reads every history row that has no time_sent and converts each one with
        /// ParseReturnBillToHistory.
        /// </summary>
        public List<ReturnBillToHistory> GetReturnBillToHistoryToSend()
        {
            return ExecuteWithExceptionHandler(
                    () =>
                    {
                        var query = @"SELECT *
                                  FROM BILLS_RETURN_HISTORY 
                                  WHERE time_sent IS NULL;";
                        var results = new List<ReturnBillToHistory>();
                        using (var cmd = new SQLiteCommand(query, Connection))
                        {
                            using (SQLiteDataReader rdr = cmd.ExecuteReader())
                            {
                                while(rdr.HasRows && rdr.Read())
                                {
                                    results.Add(ParseReturnBillToHistory(rdr));
                                }
                            }
                        }

                        return results;
                    }
            );
        }

        /// <summary>
        /// Stamps time_sent with SQLite's local time. After this, the row drops out of
        /// GetReturnBillToHistoryToSend and can be removed by DeleteReturnBillToHistory.
        /// </summary>
        public void MarkReturnBillAsSent(long returnBillId)
        {
            ExecuteWithExceptionHandler(
                    () =>
                    {
                        using (var cmd = new SQLiteCommand(@"UPDATE BILLS_RETURN_HISTORY 
                                SET time_sent = DATETIME(CURRENT_TIMESTAMP, 'localtime')
                              WHERE bill_return_id = @bill_return_id;", Connection))
                        {
                            cmd.Parameters.AddWithValue("@bill_return_id", returnBillId);
                            cmd.ExecuteNonQuery();
                        }
                    }
            );
        }

        /// <summary>
        /// Batch form of the single-id overload. The ids are longs joined as text into the IN list,
        /// so [4, 9] becomes IN (4, 9).
        /// </summary>
        public void MarkReturnBillAsSent(IEnumerable<long> returnBillId)
        {
            ExecuteWithExceptionHandler(
                    () =>
                    {
                        using (var cmd = new SQLiteCommand(@"UPDATE BILLS_RETURN_HISTORY 
                                SET time_sent = DATETIME(CURRENT_TIMESTAMP, 'localtime')
                              WHERE bill_return_id IN ("
                                                           + string.Join(", ", returnBillId.Select(x => x.ToString()))
                                                           + ");", Connection))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
            );
        }

        /// <summary>
        /// Raised by OnBillAcceptInfosUtpdated, which UpdateBillAcceptInfos calls after its commit
        /// step.
        /// </summary>
        public event EventHandler BillAcceptInfosUtpdated;

        public void OnBillAcceptInfosUtpdated()
        {
            BillAcceptInfosUtpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Deletes only history rows that are both sent and returned before dateTime. Unsent rows
        /// stay regardless of age, so pending data is not lost to cleanup.
        /// </summary>
        public void DeleteReturnBillToHistory(DateTime dateTime)
        {
            ExecuteWithExceptionHandler(
                    () =>
                    {
                        // The delete runs under _billsHistoryLocker, so it is serialized with any
                        // other code that takes the same lock.
                        lock (_billsHistoryLocker)
                        {
                            try
                            {
                                using (var cmd = new SQLiteCommand(
                                           @"DELETE FROM BILLS_RETURN_HISTORY WHERE (returned_at < @time_occured) AND (time_sent IS NOT NULL)", Connection))
                                {
                                    cmd.Parameters.Add("@time_occured", DbType.DateTime);
                                    cmd.Parameters["@time_occured"].Value = dateTime;
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            catch (SQLiteException ex)
                            {
                                // A SQLite failure is written to the event log as a
                                // Payment-sourced LocalDatabaseException, then rethrown wrapped in
                                // SqliteException with the same message.
                                EventManager.AddToEventLog(EventSource.Payment, EventCode.LocalDatabaseException, ex.Message);
                                throw new SqliteException(ex.Message, ex);
                            }
                        }
                    }
            );
        }

        /// <summary>
        /// Maps one reader row to a ReturnBillToHistory. denomination, pay_id and time_sent are
        /// read as nullable, which matches rows stored with a null denomination or payId and rows
        /// not yet sent.
        /// </summary>
        private ReturnBillToHistory ParseReturnBillToHistory(SQLiteDataReader reader)
        {
                return new ReturnBillToHistory
                       {
                           BillReturnId = reader.SafeValue<long>("bill_return_id"),
                           Denomination = reader.SafeValue<decimal?>("denomination"),
                           ReturnedAt = reader.SafeValue<DateTime>("returned_at"),
                           CassId = reader.SafeValue<long>("cass_id"),
                           PayId = reader.SafeValue<long?>("pay_id"),
                           TimeSent = reader.SafeValue<DateTime?>("time_sent")
                       };
        }

        #region ButtonHash

        /// <summary>
        /// Возвращает список хешей кнопок
        /// </summary>
        public List<ButtonHash> GetButtonHashes()
        {
            // Reads every button row. A null or empty hash becomes Guid.Empty; any other text is
            // parsed by new Guid, which throws FormatException on malformed text. There is no
            // local handler, so that exception reaches the caller.
            List<ButtonHash> buttonHashes = new List<ButtonHash>();

            using (SQLiteCommand comm = new SQLiteCommand(@"SELECT [button_id], [hash] FROM [SERVICES_BUTTONS]", Connection))
            {
                using (SQLiteDataReader rdr = comm.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        string hash = rdr.SafeValue<string>("hash");

                        ButtonHash buttonHash = new ButtonHash
                        {
                            ButtonId = rdr.SafeValue<int>("button_id"),
                            Hash = String.IsNullOrEmpty(hash) ? Guid.Empty : new Guid(hash)
                        };

                        buttonHashes.Add(buttonHash);
                    }
                }
            }
            

            return buttonHashes;

        }

        /// <summary>
        /// Удаляет кнопку
        /// </summary>
        public void DeleteButton(int buttonId)
        {
            // Deletes by id. An id with no matching row changes nothing and raises no error.
            using (SQLiteCommand comm = new SQLiteCommand("DELETE FROM [SERVICES_BUTTONS] WHERE [button_id] = @buttonId", Connection))
            {
                comm.Parameters.Add("@buttonId", DbType.Int32);
                comm.Parameters["@buttonId"].Value = buttonId;
                comm.ExecuteNonQuery();
            }

           
        }

       
        #endregion

        #region Cash balance snapshots
        /// <summary>
        /// Inserts the snapshot header and reads back its rowid through last_insert_rowid in the
        /// same command. It stores that id on the snapshot, then writes one DENOMINATION_SNAPSHOTS
        /// row for each denomination in each list. These inserts run as separate commands with no
        /// transaction opened here.
        /// </summary>
        public void AddCashBalanceSnapshot(CashBalanceSnapshot snapshot)
        {
            ExecuteWithExceptionHandler(
                () =>
                {
                        long snapshotId;
                        // Запись снимка в основную таблицу
                        using (var cmd = new SQLiteCommand(
                                @"INSERT INTO CASH_BALANCE_SNAPSHOTS
                (cassette_id, db_stacker_amount, db_payout_amount, payout_validator_amount, timestamp)
                VALUES (@cassette_id, @db_stacker_amount, @db_payout_amount, @payout_validator_amount, @timestamp);
                SELECT last_insert_rowid();", Connection))
                        {
                            cmd.Parameters.AddWithValue("@cassette_id", snapshot.CassetteID);
                            cmd.Parameters.AddWithValue("@db_stacker_amount", snapshot.DBStackerAmount);
                            cmd.Parameters.AddWithValue("@db_payout_amount", snapshot.DBPayoutAmount);
                            cmd.Parameters.AddWithValue("@payout_validator_amount", snapshot.PayoutValidatorAmount);
                            cmd.Parameters.AddWithValue("@timestamp", snapshot.TimeStamp);
                            // last_insert_rowid returns a SQLite integer, which comes back as a
                            // long; the id is written back into the caller's snapshot object.
                            snapshot.Id = (long)cmd.ExecuteScalar();
                            snapshotId = snapshot.Id;
                        }

                        // Запись номиналов (денежек) payout по данным БД
                        if(snapshot.DBPayoutDenominations != null) 
                        foreach (var denom in snapshot.DBPayoutDenominations)
                        {
                            using (var cmd = new SQLiteCommand(
                                        @"INSERT INTO DENOMINATION_SNAPSHOTS
                        (snapshot_id, source, denomination, quantity)
                        VALUES (@snapshot_id, @source, @denomination, @quantity);", Connection))
                            {
                                cmd.Parameters.AddWithValue("@snapshot_id", snapshotId);
                                // Source 0 tags rows taken from the database-side payout list,
                                // which separates them from validator rows that share the same
                                // snapshot_id.
                                cmd.Parameters.AddWithValue("@source", 0);
                                cmd.Parameters.AddWithValue("@denomination", denom.Denomination);
                                cmd.Parameters.AddWithValue("@quantity", denom.Quantity);
                                cmd.ExecuteNonQuery();
                            }
                        }

                        // Запись номиналов (денежек) с купюроприемника
                        if (snapshot.PayoutValidatorDenominations != null)
                            foreach (var denom in snapshot.PayoutValidatorDenominations)
                        {
                            using (var cmd = new SQLiteCommand(
                                        @"INSERT INTO DENOMINATION_SNAPSHOTS
                        (snapshot_id, source, denomination, quantity)
                        VALUES (@snapshot_id, @source, @denomination, @quantity);", Connection))
                            {
                                cmd.Parameters.AddWithValue("@snapshot_id", snapshotId);
                                // Source 1 tags rows reported by the payout validator.
                                cmd.Parameters.AddWithValue("@source", 1);
                                cmd.Parameters.AddWithValue("@denomination", denom.Denomination);
                                cmd.Parameters.AddWithValue("@quantity", denom.Quantity);
                                cmd.ExecuteNonQuery();
                            }
                        }
                }
            );
        }

        /// <summary>
        /// Skips the insert when LastCashBalanceSnapshotExists reports a match for this snapshot
        /// and logs that at Info level. Otherwise it delegates to AddCashBalanceSnapshot, which
        /// assigns snapshot.Id.
        /// </summary>
        public void AddCashBalanceSnapshotIfNotExists(CashBalanceSnapshot snapshot)
        {
            ExecuteWithExceptionHandler(
                () =>
                {
                    if (LastCashBalanceSnapshotExists(snapshot))
                    {
                        Logger.Info("Останній снапшот такий самий як поточний пропускаємо вставку в БД.");
                        return;
                    }

                    // Запись снимка в основную таблицу
                    AddCashBalanceSnapshot(snapshot);
                }
            );
        }

        /// <summary>
        /// Returns every snapshot without time_sent. Each row is fully parsed, including its
        /// denomination lists, while the outer reader is still open.
        /// </summary>
        public List<CashBalanceSnapshot> GetCashBalanceSnapshotsToSend()
        {
            return ExecuteWithExceptionHandler(
                () =>
                {
                    var results = new List<CashBalanceSnapshot>();
                    using (var cmd = new SQLiteCommand(
                            @"SELECT *
                                       FROM CASH_BALANCE_SNAPSHOTS
                                       WHERE time_sent IS NULL;", Connection))
                    {
                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.HasRows && rdr.Read())
                            {
                                results.Add(ParseCashBalanceSnapshot(rdr));
                            }
                        }
                    }

                    return results;
                }
            );
        }

        /// <summary>
        /// Returns the newest snapshot for the cassette, meaning the highest id, or null when the
        /// cassette has none. The loop returns on its first row, so it never iterates more than
        /// once.
        /// </summary>
        public CashBalanceSnapshot GetLastCashBalanceSnapshot(long cassetteId)
        {
            return ExecuteWithExceptionHandler(
                () =>
                {
                    using (var cmd = new SQLiteCommand(
                            @"SELECT *
                                       FROM CASH_BALANCE_SNAPSHOTS
                                       WHERE cassette_id = @cassette_id
                                       ORDER BY id DESC
                                       LIMIT 1;", Connection))
                    {
                        cmd.Parameters.AddWithValue("@cassette_id", cassetteId);
                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.HasRows && rdr.Read())
                            {
                                return ParseCashBalanceSnapshot(rdr);
                            }
                        }
                    }

                    return null;
                }
            );
        }

        /// <summary>
        /// Возвращает данные о payout из последнего снимка баланса кассеты.
        /// </summary>
        public PayoutBillsInfo GetLastPayoutInfo(long cassetteId)
        {
            try
            {
                var snapshot = GetLastCashBalanceSnapshot(cassetteId);
                if (snapshot == null)
                {
                    return null;
                }

                // The DB* fields feed the PayoutDb* properties, and the validator fields feed
                // PayoutBillsSum and PayoutBills.
                return new PayoutBillsInfo
                       {
                           PayoutDbBillsSum = snapshot.DBPayoutAmount,
                           PayoutDbBills = snapshot.DBPayoutDenominations,
                           PayoutBillsSum = snapshot.PayoutValidatorAmount,
                           PayoutBills = snapshot.PayoutValidatorDenominations
                       };
            }
            catch(Exception ex)
            {
                Logger.Error(String.Format("Помилка при отриманні останньої інформації про виплату для касети {0}: {1}", cassetteId, ex.Message));
            }

            return null;
        }

        /// <summary>
        /// Stamps one snapshot with SQLite's local time, which removes it from
        /// GetCashBalanceSnapshotsToSend and makes it eligible for DeleteCashBalanceSnapshots.
        /// </summary>
        public void MarkCashBalanceSnapshotAsSent(long snapshotId)
        {
            ExecuteWithExceptionHandler(
                () =>
                {
                        using (var cmd = new SQLiteCommand(
                                @"UPDATE CASH_BALANCE_SNAPSHOTS
                                       SET time_sent = DATETIME(CURRENT_TIMESTAMP, 'localtime')
                                       WHERE id = @id;", Connection))
                        {
                            cmd.Parameters.AddWithValue("@id", snapshotId);
                            cmd.ExecuteNonQuery();
                        }
                }
            );
        }

        /// <summary>
        /// Batch form; for example, ids [12, 15] produce WHERE id IN (12, 15).
        /// </summary>
        public void MarkCashBalanceSnapshotAsSent(IEnumerable<long> snapshotIds)
        {
            ExecuteWithExceptionHandler(
                () =>
                {
                        using (var cmd = new SQLiteCommand(
                                @"UPDATE CASH_BALANCE_SNAPSHOTS
                               SET time_sent = DATETIME(CURRENT_TIMESTAMP, 'localtime')
                               WHERE id IN ("
                              + string.Join(", ", snapshotIds.Select(x => x.ToString()))
                              + ");", Connection))
                        {
                            cmd.ExecuteNonQuery();
                        }
                }
            );
        }

        /// <summary>
        /// Deletes snapshots whose own timestamp is before dateTime, and only those already sent.
        /// Unsent snapshots stay regardless of age.
        /// </summary>
        public void DeleteCashBalanceSnapshots(DateTime dateTime)
        {
            ExecuteWithExceptionHandler(
                    () =>
                    {
                        using (var cmd = new SQLiteCommand(
                                @"DELETE FROM CASH_BALANCE_SNAPSHOTS
                                         WHERE (timestamp < @time_occured)
                                           AND (time_sent IS NOT NULL)", Connection))
                        {
                            cmd.Parameters.Add("@time_occured", DbType.DateTime).Value = dateTime;
                            cmd.ExecuteNonQuery();
                        }
                }
            );
        }
        /// <summary>
        /// Builds a snapshot from one row. KioskId comes from Certificates.TerminalID rather than
        /// from the row, and both denomination lists start empty before
        /// LoadDenominationsForSnapshot is called with the row's id.
        /// </summary>
        private CashBalanceSnapshot ParseCashBalanceSnapshot(SQLiteDataReader reader)
        {
            var result = new CashBalanceSnapshot
            {
                Id = reader.SafeValue<long>("id"),
                KioskId = Certificates.TerminalID,
                CassetteID = reader.SafeValue<long>("cassette_id"),
                DBStackerAmount = reader.SafeValue<decimal>("db_stacker_amount"),
                DBPayoutAmount = reader.SafeValue<decimal?>("db_payout_amount"),
                PayoutValidatorAmount = reader.SafeValue<decimal?>("payout_validator_amount"),
                TimeStamp = reader.SafeValue<DateTime>("timestamp"),
                TimeSent = reader.SafeValue<DateTime?>("time_sent"),
                DBPayoutDenominations = new List<DenominatonSnapshot>(),
                PayoutValidatorDenominations = new List<DenominatonSnapshot>()
            };
            LoadDenominationsForSnapshot(result, result.Id);
            return result;
        }
#endregion
    }
}
