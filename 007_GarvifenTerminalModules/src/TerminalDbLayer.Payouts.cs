/*
 * Stores currency rates, dispenser cell contents and cash payouts in the terminal's SQLite
 * database, through the shared Connection and, for most writers, the shared _locker. A payout row
 * is created by OpenPayout and then edited while its time_closed is NULL: ChangePayout and
 * SetOpenTime adjust it, and AddPayoutBill links one stored bill to it and raises its
 * dispensed_amount. ClosePayout or the bulk close methods stamp time_closed, after which
 * PayoutToSend picks it up and MarkPayoutAsSent stamps time_sent. Bills move through the
 * is_in_payout flag: MarkLastBanknoteAsStoredInPayout sets it, while AddPayoutBill and
 * MarkBanknoteAsMovedToStacker each consume one flagged, unassigned bill of the open cassette.
 * OpenPayout and AddPayoutBill return an uncommitted transaction that the caller must commit.
 */
using Interfaces;
using Interfaces.ClientService;
using Interfaces.DB;
using Garvifen.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using Garvifen.Terminal.Modules.Helper;
using Garvifen.BusinessObjects.Payouts;
using Utilities.ExtensionHelpers;
using System.Data;
using Garvifen.BusinessObjects.Bigmir;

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
        #region RATES

        /// <summary>
        /// Replaces the whole rate table with the given list inside one transaction, so readers
        /// never see a mix of old and new rates once it commits. A null list returns early and
        /// leaves the table as it is, while an empty list still runs the delete, which clears every
        /// row.
        /// </summary>
        public void UpdateCurrencyRates(List<BigmirCurrencyRate> rates)
        {
            lock (_locker)
            {
                if (rates is null)
                    return;
                // If any insert throws, the transaction is disposed without a commit, so the
                // delete is undone together with the inserts.
                using (var transaction = Connection.BeginTransaction())
                {
                    using (SQLiteCommand deleteCommand = new SQLiteCommand("DELETE FROM BIGMIR_CURRENCY_RATES", Connection, transaction))
                    {
                        deleteCommand.ExecuteNonQuery();
                    }

                    foreach (var item in rates)
                    {
                        using (
                            SQLiteCommand insertCommand =
                                new SQLiteCommand(
                                    "INSERT INTO " +
                                    "BIGMIR_CURRENCY_RATES (date, currency_id, currency_short_name, cash_buy, cash_buy_dynamic, cash_sale, cash_sale_dynamic, nbu, nbu_dynamic) " +
                                    "VALUES (@date, @currency_id, @currency_short_name, @cash_buy, @cash_buy_dynamic, @cash_sale, @cash_sale_dynamic, @nbu, @nbu_dynamic)", Connection, transaction))
                        {
                            insertCommand.Parameters.Add("@date", System.Data.DbType.DateTime);
                            insertCommand.Parameters["@date"].Value = item.Date;
                            insertCommand.Parameters.Add("@currency_id", System.Data.DbType.Int32);
                            insertCommand.Parameters["@currency_id"].Value = item.CurrencyId;
                            insertCommand.Parameters.Add("@currency_short_name", System.Data.DbType.String);
                            // The short name keeps at most the first three characters, so a name
                            // of "Dollar" is stored as "Dol" and one of "EU" stays "EU". A null or
                            // empty name is stored as an empty string rather than NULL.
                            insertCommand.Parameters["@currency_short_name"].Value = string.IsNullOrEmpty(item.CurrencyName) ? string.Empty : item.CurrencyName.Substring(0, Math.Min(3, item.CurrencyName.Length));
                            insertCommand.Parameters.Add("@cash_buy", System.Data.DbType.Currency);
                            insertCommand.Parameters["@cash_buy"].Value = item.CashBuy;
                            insertCommand.Parameters.Add("@cash_buy_dynamic", System.Data.DbType.Currency);
                            insertCommand.Parameters["@cash_buy_dynamic"].Value = item.CashBuyDynamic;
                            insertCommand.Parameters.Add("@cash_sale", System.Data.DbType.Currency);
                            insertCommand.Parameters["@cash_sale"].Value = item.CashSale;
                            insertCommand.Parameters.Add("@cash_sale_dynamic", System.Data.DbType.Currency);
                            insertCommand.Parameters["@cash_sale_dynamic"].Value = item.CashSaleDynamic;
                            insertCommand.Parameters.Add("@nbu", System.Data.DbType.Currency);
                            insertCommand.Parameters["@nbu"].Value = item.Nbu;
                            insertCommand.Parameters.Add("@nbu_dynamic", System.Data.DbType.Currency);
                            insertCommand.Parameters["@nbu_dynamic"].Value = item.NbuDynamic;
                            insertCommand.ExecuteNonQuery();
                        }
                    }
                    // Commit goes through the CheckAndCommit extension and not a direct Commit
                    // call, so its exact behaviour is defined by that helper.
                    transaction.CheckAndCommit(true);
                }
            }
        }

        #endregion

        #region Dispenser methods

        /// <summary>
        /// Maps a dispenser cell to a product row. INSERT OR REPLACE only replaces an existing row
        /// for the cell if the table has a unique constraint on it; otherwise each call adds
        /// another row. Unlike the rate and payout writers, this runs without _locker, and any
        /// error is logged and swallowed, so the caller cannot tell that it failed.
        /// </summary>
        public void UpdateDispenserCell(int cell, int productId)
        {
            const string sql = "insert or replace into " +
                               "DISPENSER (cell, dispenser_product_id) " +
                               "values (@cell, @dispenser_product_id);";

            try
            {
                using (var command = new SQLiteCommand(sql, Connection))
                {
                    command.Parameters.Add("@cell", System.Data.DbType.Int32).Value = cell;
                    command.Parameters.Add("@dispenser_product_id", System.Data.DbType.Int32).Value = productId;

                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка при получении обновлении ячейки деспенсера", ex);
            }
        }

        /// <summary>
        /// Both statements run in one command. ExecuteScalar yields the rowid produced by the
        /// trailing SELECT, which is the id of the row just inserted, because last_insert_rowid is
        /// scoped to this connection.
        /// </summary>
        public int? AddProduct(int value)
        {
            const string sql = "INSERT INTO [DISPENSER_PRODUCTS] ([value]) VALUES (@value);" +
                               "SELECT last_insert_rowid()";

            try
            {
                using (var command = new SQLiteCommand(sql, Connection))
                {
                    command.Parameters.Add("@value", System.Data.DbType.Int32).Value = value;

                    return Convert.ToInt32(command.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка при сохраненнии товара", ex);
            }

            // Reached only when the insert or the conversion threw. A null result therefore means
            // failure, never an empty id.
            return null;
        }

        /// <summary>
        /// Decrements the stock count by exactly one and has no lower bound, so a product at 0 goes
        /// to -1. An unknown id changes no rows and raises no error.
        /// </summary>
        public void DecreaseProductValue(int productId)
        {
            const string sql = "UPDATE [DISPENSER_PRODUCTS] " +
                               "   set [value] = value - 1 " +
                               "   where id = @id";

            try
            {
                using (var command = new SQLiteCommand(sql, Connection))
                {
                    command.Parameters.Add("@id", System.Data.DbType.Int32).Value = productId;

                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка при обновлении количества товаров", ex);
            }
        }

        /// <summary>
        /// The inner join returns a product only when the cell has a mapping and the referenced
        /// DISPENSER_PRODUCTS row exists. If several rows match, only the first is read.
        /// </summary>
        public DispenserProduct GetCellProduct(int cell)
        {
            const string sql = "select d.dispenser_product_id, dp.value\r\n" +
                               "   from DISPENSER d\r\n" +
                               "   join DISPENSER_PRODUCTS dp on dp.id = d.dispenser_product_id\r\n" +
                               "   where d.cell = @cell";

            try
            {
                using (var command = new SQLiteCommand(sql, Connection))
                {
                    command.Parameters.Add("@cell", System.Data.DbType.Int32).Value = cell;

                    using (SQLiteDataReader dte = command.ExecuteReader())
                    {
                        if (dte.HasRows)
                        {
                            dte.Read();

                            return new DispenserProduct(
                                dte.GetInt32(dte.GetOrdinal("dispenser_product_id")),
                                dte.GetInt32(dte.GetOrdinal("value")));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка при получении товара из ячейки", ex);
            }

            // Null covers three cases: the cell is unmapped, the product row is missing, or the
            // query failed and was logged.
            return null;
        }

        #endregion

        #region Payouts

        /// <summary>
        /// Runs the count query on every read, so each access hits the database and the value is
        /// not cached.
        /// </summary>
        public int AllNotSentPayoutCount => GetCountByQuery(AllNotSentPayoutsCountQuery);

        public int NotSentPayoutsCount => GetCountByQuery(NotSentPayoutsCountQuery);

        /// <summary>
        /// Edits only payouts that are still open. A null statusCodeId or ncpId keeps the stored
        /// value through IFNULL, while both amounts are always overwritten. For example,
        /// ChangePayout(5, null, 100, 40, null) keeps payout 5's status and ncp_id and sets its
        /// amounts to 100 and 40. A closed or unknown payout is left untouched and no error is
        /// raised.
        /// </summary>
        public void ChangePayout(long payoutId, int? statusCodeId, decimal payoutAmount, decimal dispensedAmount, int? ncpId)
        {
            lock (_locker)
            {
                using (SQLiteCommand command = new SQLiteCommand("UPDATE PAYOUTS SET " +
                                                                   "status_code_id = IFNULL(@status_code_id, status_code_id), " +
                                                                   "ncp_id = IFNULL(@ncp_id, ncp_id), " +
                                                                   "payout_amount = @payout_amount, " +
                                                                   "dispensed_amount = @dispensed_amount " +
                                                                 "WHERE (payout_id = @payout_id AND time_closed IS NULL)", Connection))
                {
                    command.Parameters.Add("@payout_id", System.Data.DbType.Int64).Value = payoutId;
                    command.Parameters.Add("@ncp_id", System.Data.DbType.Int32).Value = ncpId != null ? (object)ncpId : DBNull.Value;
                    command.Parameters.Add("@status_code_id", System.Data.DbType.Int32).Value = statusCodeId != null ? (object)statusCodeId : DBNull.Value;
                    command.Parameters.Add("@payout_amount", System.Data.DbType.Currency).Value = payoutAmount;
                    command.Parameters.Add("@dispensed_amount", System.Data.DbType.Currency).Value = dispensedAmount;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Re-stamps time_opened with the current UTC time in SQLite's format, which includes
        /// fractional seconds. This only works while the payout is open.
        /// </summary>
        public void SetOpenTime(long payoutId)
        {
            lock (_locker)
            {
                using (SQLiteCommand command = new SQLiteCommand("UPDATE PAYOUTS SET " +
                                                                     "time_opened = strftime('%Y-%m-%d %H:%M:%f', 'now') " +
                                                                 "WHERE (payout_id = @payout_id AND time_closed IS NULL)", Connection))
                {
                    command.Parameters.Add("@payout_id", System.Data.DbType.Int64).Value = payoutId;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the payout whose time_closed sorts last. Because the timestamps are stored as
        /// text, the sort order is the text order of those stamps. Open payouts are never returned.
        /// This read does not take _locker.
        /// </summary>
        public Payout GetLastPayout()
        {
            Payout payout = null;
            using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM PAYOUTS p\r\n" +
                                @"                WHERE p.time_closed IS NOT NULL
                                ORDER BY p.time_closed DESC
                                LIMIT 1", Connection))
            {
                payout = GetPayoutFromCommand(command);
            }
            return payout;
        }

        /// <summary>
        /// Looks up one payout by id whether or not it is closed or sent. The result object is
        /// built by GetPayoutFromCommand.
        /// </summary>
        public Payout GetPayout(long payId)
        {
            Payout payout = null;
            using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM PAYOUTS p\r\n" +
                                @"                WHERE p.payout_id = @payout_id
                                ORDER BY p.time_closed DESC
                                LIMIT 1", Connection))
            {
                command.Parameters.Add("@payout_id", System.Data.DbType.Int64);
                command.Parameters["@payout_id"].Value = payId;
                payout = GetPayoutFromCommand(command);
            }
            return payout;
        }

        /// <summary>
        /// Not limited to open or closed payouts. Each call overwrites time_sent with the current
        /// UTC time, so calling it twice moves the stamp forward.
        /// </summary>
        public void MarkPayoutAsSent(long payoutId)
        {
            lock (_locker)
            {
                using (SQLiteCommand command =
                    new SQLiteCommand(
                        "UPDATE PAYOUTS SET " +
                            "time_sent = strftime('%Y-%m-%d %H:%M:%f', 'now') " +
                         "WHERE (payout_id = @payout_id)", Connection))
                {
                    command.Parameters.Add("@payout_id", System.Data.DbType.Int64);
                    command.Parameters["@payout_id"].Value = payoutId;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Inserts a new open payout row and returns the transaction it ran in. When the caller
        /// passes null, this method begins a transaction it owns and hands it back uncommitted, so
        /// the caller must commit or roll it back. The returned transaction can be passed on to
        /// AddPayoutBill so the payout and its bills are committed together.
        /// </summary>
        public SQLiteTransaction OpenPayout(IClientService service, SQLiteTransaction transaction = null)
        {
            lock (_locker)
            {
                bool ownsTransaction = transaction == null;
                if (transaction == null)
                {
                    transaction = Connection.BeginTransaction();
                }
                // The open cassette id is read before the insert and stored as cass_id, tying the
                // payout to the cassette that is current at this moment.
                var cassId = LastOpenCassetteId;
                Logger.InfoFormat("PAYOUT_ID = {0}", service.PayoutId);
                try
                {
                using (SQLiteCommand command = new SQLiteCommand(
                                                    "INSERT INTO PAYOUTS (payout_id, status_code_id, serv_id, properties, ncp_id, payout_amount, cass_id, time_opened) VALUES " +
                                                             "(@payout_id, @status_code_id, @serv_id, @properties, @ncp_id, @payout_amount, @cass_id, strftime('%Y-%m-%d %H:%M:%f', 'now'))", Connection, transaction))
                {
                    command.Parameters.Add("@payout_id", System.Data.DbType.Int64);
                    command.Parameters["@payout_id"].Value = service.PayoutId;

                    command.Parameters.Add("@status_code_id", System.Data.DbType.Int32);
                    command.Parameters["@status_code_id"].Value = (int)service.PayoutStatusCode;

                    command.Parameters.Add("@serv_id", System.Data.DbType.Int32);
                    command.Parameters["@serv_id"].Value = service.ServiceId;
                    command.Parameters.Add("@properties", System.Data.DbType.String);
                    command.Parameters["@properties"].Value = service.PropsStr;
                    command.Parameters.Add("@ncp_id", System.Data.DbType.Int32);
                    // When there is no NcpContext, ncp_id is stored as NULL rather than 0.
                    command.Parameters["@ncp_id"].Value = NcpContext?.NCPId ?? (object)DBNull.Value;
                    command.Parameters.Add("@payout_amount", System.Data.DbType.Currency);
                    command.Parameters["@payout_amount"].Value = service.TotalPaySum;
                    command.Parameters.Add("@cass_id", System.Data.DbType.Int64);
                    command.Parameters["@cass_id"].Value = cassId;
                    command.ExecuteNonQuery();
                }
                }
                catch
                {
                    // A transaction that came from the caller is never rolled back here; after the
                    // rethrow the caller decides its fate.
                    if (ownsTransaction)
                    {
                        transaction.Rollback();
                        transaction.Dispose();
                    }
                    throw;
                }
                return transaction;
            }
        }

        public Payout PayoutToSend(string[] failedPayoutsId)
        {
            Payout payout = null;
            var failedParameterNames = failedPayoutsId.Select((id, index) => "@failed_id" + index).ToArray();
            string lastFailedPayoutsId = string.Join(",", failedParameterNames);
            using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM PAYOUTS WHERE (time_sent IS NULL AND time_closed IS NOT NULL AND payout_id NOT IN ("
                                                                                        + lastFailedPayoutsId + ")) ORDER BY payout_id ASC LIMIT 1", Connection))
            {
                for (int i = 0; i < failedParameterNames.Length; i++)
                {
                    command.Parameters.AddWithValue(failedParameterNames[i], failedPayoutsId[i]);
                }
                payout = GetPayoutFromCommand(command);
            }
            // Bills and the cassette are loaded only when a payout was found. The cassette id
            // comes from the payout's own Cassette if present, otherwise from the first bill's
            // CassId. When neither exists, Cassette ends up null.
            if (payout != null)
            {
                payout.PayoutBills = GetBillsForPayout(payout.PayoutId).ToList();
                var cassId = payout.Cassette?.CassetteID ?? payout.PayoutBills.FirstOrDefault()?.CassId;
                payout.Cassette = cassId.HasValue ? GetCassette(cassId.Value) : null;
            }
            return payout;
        }

        /// <summary>
        /// Unlike the overload above, this one ignores time_sent and time_closed and returns the
        /// payout by id in any state, filled with its bills and cassette in the same way.
        /// </summary>
        public Payout PayoutToSend(long payoutId)
        {
            Payout payout = null;
            using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM PAYOUTS WHERE payout_id = @payout_id ORDER BY payout_id ASC LIMIT 1", Connection))
            {
                command.Parameters.Add("@payout_id", System.Data.DbType.Int64);
                command.Parameters["@payout_id"].Value = payoutId;
                payout = GetPayoutFromCommand(command);
            }
            if (payout != null)
            {
                payout.PayoutBills = GetBillsForPayout(payout.PayoutId).ToList();
                var cassId = payout.Cassette?.CassetteID ?? payout.PayoutBills.FirstOrDefault()?.CassId;
                payout.Cassette = cassId.HasValue ? GetCassette(cassId.Value) : null;
            }
            return payout;
        }

        /// <summary>
        /// Merges new keys into the payout's stored properties string, and existing keys win. For
        /// example, with stored {a=1} and paramDict {a=2, b=3}, a stays 1 and only b is added. The
        /// result is written back sorted by key. The commands here run on the connection without
        /// the transaction argument.
        /// </summary>
        public void AddPayoutPproperties(long payoutId, Dictionary<string, string> paramDict, SQLiteTransaction transaction = null)
        {
            lock (_locker)
            {
                var propsStr = string.Empty;
                using (SQLiteCommand selectCommand = new SQLiteCommand("SELECT properties FROM PAYOUTS WHERE payout_id = @payout_id ORDER BY payout_id ASC LIMIT 1", Connection))
                {
                    selectCommand.Parameters.Add("@payout_id", System.Data.DbType.Int64);
                    selectCommand.Parameters["@payout_id"].Value = payoutId;

                    using (SQLiteDataReader dte = selectCommand.ExecuteReader())
                    {

                        // An unknown payout leaves propsStr empty. The merge then starts from an
                        // empty dictionary, and the later update matches no row.
                        if (dte.HasRows)
                        {
                            dte.Read();
                            propsStr = dte.SafeValue<string>("properties");
                        }
                    }
                }

                var dictionary = propsStr.GetParameterDictionary();

                int count = 0;
                foreach (var pair in paramDict)
                {
                    if (!dictionary.ContainsKey(pair.Key))
                    {
                        dictionary.Add(pair.Key, pair.Value);
                        count++;
                    }

                }

                // The row is rewritten only when at least one key was new, so repeating a call
                // with the same keys costs no write.
                if (count > 0)
                {
                    var newPropStr = dictionary.OrderBy(x => x.Key).GetPropsStr();
                    using (SQLiteCommand updateCommand = new SQLiteCommand("UPDATE PAYOUTS \r\n" +
                                                                    "   SET properties = @properties " +
                                                                    "WHERE (payout_id = @payout_id)", Connection))
                    {
                        updateCommand.Parameters.Add("@payout_id", System.Data.DbType.Int64);
                        updateCommand.Parameters["@payout_id"].Value = payoutId;
                        updateCommand.Parameters.Add("@properties", System.Data.DbType.String);
                        updateCommand.Parameters["@properties"].Value = newPropStr;
                        updateCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Records one dispensed bill. It takes the oldest stacked bill, by time_stacked, of this
        /// denomination and type in the currently open cassette that is flagged is_in_payout and
        /// not yet linked to any payout. It stamps that bill with the payout id and time, then adds
        /// the denomination to the payout's dispensed_amount. Transaction ownership works as in
        /// OpenPayout: a null argument starts a transaction owned here that is returned
        /// uncommitted.
        /// </summary>
        public SQLiteTransaction AddPayoutBill(SQLiteTransaction transaction, long payoutId, decimal denomination, BillType billType)
        {
            lock (_locker)
            {
                Logger.DebugFormat("Додаємо видану купюру в БД (payoutId={0}, denom={1}", payoutId, denomination);
                bool ownsTransaction = transaction == null;
                if (transaction == null)
                {
                    transaction = Connection.BeginTransaction();
                }
                var lastCassId = LastOpenCassetteId;
                try
                {
                // The inner SELECT with LIMIT 1 makes sure exactly one bill row is claimed per
                // call, even when several identical bills qualify. Because the claimed bill gets a
                // payout_id, the next call picks the next oldest bill.
                using (SQLiteCommand moveCommand = new SQLiteCommand(@"UPDATE BILLS SET payout_id = @payout_id, payout_time = strftime('%Y-%m-%d %H:%M:%f', 'now')" +
                   @"WHERE bill_id IN (SELECT bill_id FROM BILLS
                          WHERE payout_id IS NULL AND payout_time IS NULL
                               AND denomination = @denomination AND is_in_payout = 1 AND cass_id = @cass_id AND bill_type_id = @bill_type_id
                          ORDER BY time_stacked ASC
                         LIMIT 1)", Connection, transaction))
                {
                    moveCommand.Parameters.Add("@payout_id", System.Data.DbType.Int64);
                    moveCommand.Parameters["@payout_id"].Value = payoutId;

                    moveCommand.Parameters.Add("@cass_id", System.Data.DbType.Int64);
                    moveCommand.Parameters["@cass_id"].Value = lastCassId;

                    moveCommand.Parameters.Add("@denomination", System.Data.DbType.Decimal);
                    moveCommand.Parameters["@denomination"].Value = denomination;
                    moveCommand.Parameters.Add("@bill_type_id", System.Data.DbType.Int32);
                    moveCommand.Parameters["@bill_type_id"].Value = (int)billType;
                    moveCommand.ExecuteNonQuery();
                    // Runs no matter how many rows the bill update changed. It adds the
                    // denomination to the current stored value, so a payout at 100 with a 50 bill
                    // becomes 150.
                    using (SQLiteCommand updateCommand = new SQLiteCommand(@"UPDATE PAYOUTS SET dispensed_amount = (SELECT dispensed_amount FROM PAYOUTS WHERE payout_id = @payout_id) + @denomination
                                                                            WHERE (payout_id = @payout_id)", Connection, transaction))
                    {
                        updateCommand.Parameters.Add("@denomination", System.Data.DbType.Currency);
                        updateCommand.Parameters["@denomination"].Value = denomination;
                        updateCommand.Parameters.Add("@payout_id", System.Data.DbType.Int64);
                        updateCommand.Parameters["@payout_id"].Value = payoutId;

                        updateCommand.ExecuteNonQuery();
                    }
                }
                }
                catch
                {
                    if (ownsTransaction)
                    {
                        transaction.Rollback();
                        transaction.Dispose();
                    }
                    throw;
                }

                Logger.DebugFormat("Купюра в БД добавлена (payoutId={0}, denom={1}", payoutId, denomination);
                return transaction;
            }
        }

        /// <summary>
        /// Stamps time_closed with the current UTC time and keeps the existing status when
        /// statusCodeId is null. Payouts that are already closed are not touched, so their close
        /// time is never moved. When a transaction is passed, the change commits or rolls back with
        /// it.
        /// </summary>
        public void ClosePayout(long payoutId, int? statusCodeId = null, SQLiteTransaction transaction = null)
        {
            lock (_locker)
            {
                using (SQLiteCommand command = new SQLiteCommand("UPDATE PAYOUTS SET " +
                                                                     "time_closed = strftime('%Y-%m-%d %H:%M:%f', 'now'), " +
                                                                     "status_code_id = ifnull(@status_code_id, status_code_id) " +
                                                                 "WHERE (payout_id = @payout_id AND time_closed IS NULL)", Connection, transaction))
                {
                    command.Parameters.Add("@payout_id", System.Data.DbType.Int64).Value = payoutId;
                    command.Parameters.Add("@status_code_id", System.Data.DbType.Int32).Value = statusCodeId.HasValue ? (object)statusCodeId.Value : DBNull.Value;
                    command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Закрытие всех необратабнынных выплат
        /// </summary>
        /// <returns>Кол-во строк, которые были изменены</returns>
        public int CloseAllPayouts()
        {
            lock (_locker)
            {
                int changed;
                using (SQLiteCommand command = new SQLiteCommand("UPDATE PAYOUTS SET time_closed = CURRENT_TIMESTAMP WHERE time_closed IS NULL", Connection))
                {
                    changed = command.ExecuteNonQuery();
                }
                return changed;
            }
        }

        /// <summary>
        /// Closes open payouts whose time_opened is at least the given age. The span is truncated
        /// to whole minutes, so 90.9 minutes becomes 90, and anything under a minute becomes 0,
        /// which closes every open payout opened up to now. Rows with a NULL time_opened never
        /// match the comparison and stay open. Returns the number of rows closed.
        /// </summary>
        public int CloseAllPayoutsOlderThen(TimeSpan olderThen)
        {
            lock (_locker)
            {
                int changed;

                var minutes = (int)olderThen.TotalMinutes;
                var comandStr = $"UPDATE PAYOUTS SET time_closed = CURRENT_TIMESTAMP WHERE time_closed IS NULL AND time_opened <= datetime('now','-{minutes} minutes') ";
                using (SQLiteCommand command = new SQLiteCommand(comandStr, Connection))
                {
                    changed = command.ExecuteNonQuery();
                }

                return changed;
            }
        }

        /// <summary>
        /// Пометить купюру как помещенную в лоток выдачи
        /// </summary>
        /// <returns>True - если операция прошла успешно, иначе False</returns>
        public bool MarkBanknoteAsMovedToStacker(decimal denomination, BillType billType = BillType.Banknote)
        {
            lock (_locker)
            {
                bool result = false;

                var lastCassId = LastOpenCassetteId;
                using (SQLiteCommand command = new SQLiteCommand(@"UPDATE BILLS SET is_in_payout = 0 WHERE bill_id IN (SELECT bill_id FROM BILLS
                  WHERE denomination = @denomination AND is_in_payout = 1 AND cass_id = @cass_id
                  AND bill_type_id = @bill_type_id AND payout_time IS NULL AND payout_id IS NULL
                  ORDER BY time_stacked ASC
                 LIMIT 1)", Connection))
                {
                    command.Parameters.Add("@cass_id", System.Data.DbType.Int64);
                    command.Parameters["@cass_id"].Value = lastCassId;
                    command.Parameters.Add("@denomination", System.Data.DbType.Decimal);
                    command.Parameters["@denomination"].Value = denomination;
                    command.Parameters.Add("@bill_type_id", System.Data.DbType.Int32);
                    command.Parameters["@bill_type_id"].Value = (int)billType;
                    result = command.ExecuteNonQuery() > 0;
                }
                return result;
            }
        }

        /// <summary>
        /// Carries bills that were flagged for payout but never dispensed out of a closed cassette
        /// into the currently open one. It does nothing when the closed cassette has no such bills.
        /// The open cassette id is read first, so it must already refer to the new cassette when
        /// this is called.
        /// </summary>
        public void MovePayoutBanknotesToNewCassette(long lastClosedCassId)
        {
            lock (_locker)
            {
                var lastOpenCassId = LastOpenCassetteId;
                IEnumerable<PayoutBillInfo> payoutBillInfos = null;
                using (SQLiteCommand moveCommand = new SQLiteCommand(@"SELECT * FROM BILLS WHERE cass_id = @cass_id AND is_in_payout = 1 AND payout_time IS NULL AND payout_id IS NULL ORDER BY bill_id ASC", Connection))
                {
                    moveCommand.Parameters.Add("@cass_id", DbType.Int64);
                    moveCommand.Parameters["@cass_id"].Value = lastClosedCassId;
                    payoutBillInfos = GetPayoutBillsFromCommand(moveCommand);
                }

                if (payoutBillInfos != null && payoutBillInfos.Any())
                {
                    // Starting with a null transaction, AddBillsFromLastCass returns the
                    // transaction that RefillCassette continues. A null result from RefillCassette
                    // ends the method without a commit.
                    var transaction = AddBillsFromLastCass(lastClosedCassId, null);

                    transaction = RefillCassette(lastOpenCassId, payoutBillInfos, transaction);
                    if (transaction == null)
                    {
                        return;
                    }
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Flags the row with the highest bill_id in the whole BILLS table, whatever its cassette
        /// or state, so this must be called right after the bill has been inserted and before any
        /// other bill is written.
        /// </summary>
        public void MarkLastBanknoteAsStoredInPayout()
        {
            lock (_locker)
            {
                var lastCassId = LastOpenCassetteId;
                using (SQLiteCommand command = new SQLiteCommand(@"UPDATE BILLS SET is_in_payout = 1 WHERE bill_id IN (SELECT bill_id
                  FROM BILLS
                  ORDER BY bill_id DESC
                  LIMIT 1)", Connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }
        #endregion
    }
}
