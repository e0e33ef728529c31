/*
 * Reads and updates cassette records in the terminal's local SQLite database. It counts the bills
 * per denomination still held in a cassette and finds the open, installed-but-unsent,
 * removed-but-unsent and most recently removed cassettes. It also stamps the *_sent columns once a
 * cassette's install or removal has been sent. Every public member runs its SQL through
 * ExecuteWithExceptionHandler on the shared Connection, and the writes also take _locker. The
 * properties that build a Cassette read one CASSETTES row and then, while that reader is still
 * open, call the bill-count methods, GetCassetteRefill and sometimes GetLastPayoutInfo for the
 * same cass_id on the same connection. Partial encashments live in PARTIAL_ENCASHMENTS and are
 * merged into the removal queries with LEFT JOIN and IFNULL, so a cassette still in place can be
 * reported as removed through its partial encashment.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Garvifen.Terminal.Modules.Helper;
using System.Data.SQLite;
using Garvifen.BusinessObjects;

namespace Garvifen.Terminal.Modules {
    internal partial class TerminalDbLayer {
        #region Properties
        /// <summary>
        /// Counts the bills still in the cassette per denomination, meaning rows with no payout
        /// time, payout id or encashment time. includePayoutBills selects the payout filter: null
        /// applies none, true keeps only is_in_payout = 1, and false keeps is_in_payout NULL or 0.
        /// For example, three 100 bills and one 500 bill give two entries, {100, 3} and {500, 1}.
        /// If no bill matches, the list is empty.
        /// </summary>
        public List<BillsInfo> GetCassetteBillsInfo(long cassetteId, bool? includePayoutBills = null) {
            return ExecuteWithExceptionHandler(() =>
            {
                var result = new List<BillsInfo>();
                // Only fixed SQL fragments are concatenated here, and the cassette id is always
                // bound as a parameter. Each fragment starts and ends with a space so the text
                // stays valid whichever branch is taken.
                var query = @"SELECT denomination, COUNT(*) as count FROM BILLS WHERE cass_id = @cass_id
                            AND payout_time IS NULL AND payout_id IS NULL AND encashment_time IS NULL "
                            + (includePayoutBills.HasValue ? (includePayoutBills.Value 
                            ? " AND is_in_payout = 1 "
                            : " AND (is_in_payout IS NULL OR is_in_payout = 0) ")
                            : string.Empty) + " GROUP BY denomination";
                using (var dbCommand = new SQLiteCommand(query, Connection)) {
                    dbCommand.Parameters.Add("@cass_id", DbType.Int64);
                    dbCommand.Parameters["@cass_id"].Value = cassetteId;

                    using (var dataReader = dbCommand.ExecuteReader()) {
                        while (dataReader.Read()) {
                            // The count column is read through its SQL alias "count"; renaming the
                            // alias in the query would break this lookup.
                            var billsInfo = new BillsInfo {
                                Denomination = DbValueHelper.SafeValue<decimal>(dataReader, "denomination"),
                                BillsCount = DbValueHelper.SafeValue<int>(dataReader, "count")
                            };
                            result.Add(billsInfo);
                        }
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// Counts the bills of the cassette's current partial encashment when one exists. In that
        /// case only rows carrying that partial_encashment_id are counted, without the
        /// encashment_time filter. Otherwise it falls back to GetCassetteBillsInfo with the same
        /// payout filter. includePayoutBills works as in GetCassetteBillsInfo, except that false
        /// here keeps every row whose is_in_payout is NULL or anything other than 1.
        /// </summary>
        public List<BillsInfo> GetLastCassetteBillsInfo(long cassetteId,  bool? includePayoutBills = null)
        {
            return ExecuteWithExceptionHandler(() =>
            {
                var result = new List<BillsInfo>();
                // This call is not wrapped itself, so anything it throws surfaces inside this
                // method's ExecuteWithExceptionHandler lambda.
                var partialEncashmentId = GetLastPartialEncashmentIdForCassette(cassetteId);
                if (partialEncashmentId != null)
                {
                    var separatedQuery = @"SELECT denomination, COUNT(*) as count FROM BILLS WHERE cass_id = @cass_id AND partial_encashment_id = @partial_encashment_id 
                            AND payout_time IS NULL AND payout_id IS NULL " 
                            + (includePayoutBills.HasValue ? (includePayoutBills.Value
                            ? " AND is_in_payout = 1 "
                            : " AND (is_in_payout IS NULL OR is_in_payout != 1) "): string.Empty) + " GROUP BY denomination";
                    using (var cmd = new SQLiteCommand(separatedQuery, Connection))
                    {
                        cmd.Parameters.Add("@cass_id", DbType.Int64);
                        cmd.Parameters["@cass_id"].Value = cassetteId;
                        // Bound as Int32 to match the int? produced by
                        // GetLastPartialEncashmentIdForCassette.
                        cmd.Parameters.Add("@partial_encashment_id", DbType.Int32);
                        cmd.Parameters["@partial_encashment_id"].Value = partialEncashmentId.Value;
                        using (var dataReader = cmd.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                var billsInfo = new BillsInfo
                                {
                                    Denomination = DbValueHelper.SafeValue<decimal>(dataReader, "denomination"),
                                    BillsCount = DbValueHelper.SafeValue<int>(dataReader, "count")
                                };
                                result.Add(billsInfo);
                            }
                        }
                    }
                }
                else
                {
                    // The fallback replaces the empty list built above with the result of the
                    // nested, separately wrapped call.
                    result = GetCassetteBillsInfo(cassetteId, includePayoutBills);
                }
                return result;
            });
        }

        /// <summary>
        /// Picks the highest partial_encashment_id recorded for the cassette and returns it only
        /// while the cassette itself has no time_removed. For example, if cassette 12 has partial
        /// encashments 4 and 7 and is still installed, the result is 7. If cassette 12 has been
        /// removed, or has no partial encashments, the result is null. The LEFT JOIN also gives a
        /// null time_removed when no CASSETTES row matches, so the id is returned in that case too.
        /// </summary>
        private int? GetLastPartialEncashmentIdForCassette(long cassetteId)
        {
            int? result = null;
            var query = @"SELECT pe.partial_encashment_id
                              ,c.time_removed                       
                       FROM PARTIAL_ENCASHMENTS pe                      
                       LEFT JOIN CASSETTES c ON pe.cass_id = c.cass_id                      
                       WHERE pe.cass_id = @cass_id                       
                       ORDER BY pe.partial_encashment_id DESC                       
                       LIMIT 1";
            using (var dbCommand = new SQLiteCommand(query, Connection))
            {
                dbCommand.Parameters.Add("@cass_id", DbType.Int64);
                dbCommand.Parameters["@cass_id"].Value = cassetteId;

                using (var dataReader = dbCommand.ExecuteReader())
                {
                    // LIMIT 1 means at most one row, so a single Read is enough.
                    if (dataReader.HasRows && dataReader.Read())
                    {
                        var timeRemoved = DbValueHelper.SafeValue<DateTime?>(dataReader, "time_removed");
                        var partialEncashmentId = DbValueHelper.SafeValue<int>(dataReader, "partial_encashment_id");
                        // A removed cassette hides its partial encashment id, which sends
                        // GetLastCassetteBillsInfo to its full-cassette count.
                        result = timeRemoved == null ? partialEncashmentId : (int?) null;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Like GetCassetteBillsInfo, but it also attaches the currency by joining BILLS to
        /// PAYMENTS, SERVICES and CURRENCIES. It then groups by denomination and currency, so the
        /// same denomination in two currencies yields two entries. Because these are inner joins, a
        /// bill whose payment, service or currency row is missing is not counted. This query
        /// applies no encashment_time filter, and its false payout filter is "NULL or not 1".
        /// Results come ordered by currency_id, then denomination.
        /// </summary>
        public List<BillsInfo> GetCassetteBillsInfoEx(long cassetteId, bool? includePayoutBills = null) {
            return ExecuteWithExceptionHandler(() =>
            {
                var result = new List<BillsInfo>();
                // The GROUP BY literal has no leading space and relies on the trailing space of
                // the preceding fragment; any edit to the fragments must keep that space.
                var query = @"SELECT BILLS.denomination, COUNT(*) AS count, CURRENCIES.currency_id, CURRENCIES.currency_short_name, CURRENCIES.currency_name
                    FROM BILLS 
                        INNER JOIN PAYMENTS ON BILLS.pay_id = PAYMENTS.pay_id
                        INNER JOIN SERVICES ON PAYMENTS.serv_id = SERVICES.serv_id
                        INNER JOIN CURRENCIES ON SERVICES.currency_id = CURRENCIES.currency_id                            
                    WHERE cass_id = @cass_id AND BILLS.payout_time IS NULL AND BILLS.payout_id IS NULL " +
                            (includePayoutBills.HasValue ? (includePayoutBills.Value
                                ? " AND BILLS.is_in_payout = 1 "
                                : " AND (BILLS.is_in_payout IS NULL OR BILLS.is_in_payout != 1) ") : string.Empty) +
                            @"GROUP BY BILLS.denomination, CURRENCIES.currency_short_name, CURRENCIES.currency_name, CURRENCIES.currency_id
                    ORDER BY CURRENCIES.currency_id, BILLS.denomination";
                using (var dbCommand = new SQLiteCommand(query, Connection)) {
                    dbCommand.Parameters.Add("@cass_id", DbType.Int64);
                    dbCommand.Parameters["@cass_id"].Value = cassetteId;

                    using (var dataReader = dbCommand.ExecuteReader()) {
                        if (dataReader.HasRows) {
                            while (dataReader.Read()) {
                                var billsInfo = new BillsInfo {
                                    Denomination = DbValueHelper.SafeValue<decimal>(dataReader, "denomination"),
                                    BillsCount = DbValueHelper.SafeValue<int>(dataReader, "count"),
                                    Currency = new Currency
                                    {
                                        CurrencyID = DbValueHelper.SafeValue<int>(dataReader, "currency_id"),
                                        CurrencyShortName = DbValueHelper.SafeValue<string>(dataReader, "currency_short_name"),
                                        CurrencyName = DbValueHelper.SafeValue<string>(dataReader, "currency_name")
                                    }
                                };
                                result.Add(billsInfo);
                            }
                        }
                    }
                }
                return result;
            });
        }
        #endregion

        /// <summary> Получить ID последней открытой кассеты в базе </summary>
        public long LastOpenCassetteId {
            // Returns the highest cass_id with no time_removed, or 0 when every cassette is
            // removed or the table is empty. In that case ExecuteScalar yields null and the
            // initial value is kept.
            get {
                return ExecuteWithExceptionHandler(() => {
                    var lastOpenCassetteId = 0L;

                    using (var dbCommand = new SQLiteCommand(
                        "SELECT cass_id FROM CASSETTES WHERE (time_removed IS NULL) ORDER BY cass_id DESC LIMIT 1", Connection)) {
                        var resultValue = dbCommand.ExecuteScalar();

                        if (resultValue != null) {
                            lastOpenCassetteId = Convert.ToInt64(resultValue);
                        }
                    }

                    return lastOpenCassetteId;
                }
                );
            }
        }

        /// <summary> Получить последнюю открытую кассету в базе </summary>
        public Cassette LastOpenCassette {
            // Loads the open cassette with the highest cass_id, or null if none. It fills
            // BillsInfos with the non-payout counts and PayoutBillsInfos with the payout counts,
            // each from a separate GetCassetteBillsInfo query. Those nested queries and
            // GetCassetteRefill run on the same Connection while this reader is still open.
            get {
                return ExecuteWithExceptionHandler(() => {
                    Cassette lastCassette = null;

                    using (var dbCommand = new SQLiteCommand("SELECT * FROM CASSETTES WHERE (time_removed IS NULL) ORDER BY cass_id DESC LIMIT 1", Connection)) {
                        using (SQLiteDataReader dataReader = dbCommand.ExecuteReader()) {
                            if (dataReader.HasRows) {
                                // HasRows was checked first, and LIMIT 1 guarantees this single
                                // Read lands on the only row.
                                dataReader.Read();
                                var cassId = dataReader.GetInt64(dataReader.GetOrdinal("cass_id"));
                                // time_installed is read with GetDateTime rather than SafeValue,
                                // so this path expects the column to hold a value.
                                lastCassette = new Cassette {
                                    CassetteID = cassId,
                                    TimeInstalled = dataReader.GetDateTime(dataReader.GetOrdinal("time_installed")),
                                    TimeRemoved = DbValueHelper.SafeValue<DateTime?>(dataReader, "time_removed"),
                                    Capacity = DbValueHelper.SafeValue<int>(dataReader, "capacity"),
                                    RemovedBy = DbValueHelper.SafeValue<int?>(dataReader, "removed_by"),
                                    BillsInfos = GetCassetteBillsInfo(cassId, false),
									PayoutBillsInfos = GetCassetteBillsInfo(cassId, true),
                                    CassetteRefill = GetCassetteRefill(cassId),
                                    IsPartialEncashment = DbValueHelper.SafeValue<bool>(dataReader, "is_partial_encashment")
                                };
                            }
                        }
                    }

                    return lastCassette;
                }
                );
            }
        }

        /// <summary> Получить ID последней кассеты в базе </summary>
        public long LastCasetteId {
            // Returns the highest cass_id whether the cassette is open or removed, or 0 when the
            // table is empty.
            get {
                return ExecuteWithExceptionHandler(() => {
                    long lastCasetteId = 0;

                    using (var dbCommand = new SQLiteCommand("SELECT cass_id FROM CASSETTES ORDER BY cass_id DESC LIMIT 1", Connection)) {
                        var resultValue = dbCommand.ExecuteScalar();

                        if (resultValue != null) {
                            lastCasetteId = Convert.ToInt64(resultValue);
                        }
                    }

                    return lastCasetteId;
                }
                );
            }
        }
				
				/// <summary> Получить ID последней частичной инкассации в базе </summary>
        public long? LastPartialEncashId {
            // Returns the highest partial_encashment_id among partial encashments that have a
            // time_removed. The value starts at 0 and any 0 is mapped to null, so both "no
            // matching row" and an id of 0 produce null. For example, removed rows 3 and 5 give 5.
            get {
                return ExecuteWithExceptionHandler(() => {
                    long? lastPartialEncashId = 0;
                    using (var dbCommand = new SQLiteCommand("SELECT partial_encashment_id FROM PARTIAL_ENCASHMENTS WHERE (time_removed IS NOT NULL) ORDER BY partial_encashment_id DESC LIMIT 1", Connection)) {
                        var resultValue = dbCommand.ExecuteScalar();

                        if (resultValue != null) {
                            lastPartialEncashId = Convert.ToInt64(resultValue);
                        }
                    }
                    return lastPartialEncashId == 0 ? null : lastPartialEncashId;
                }
                );
            }
        }

        /// <summary>
        /// Returns the lowest-numbered cassette that has an install time but no
        /// time_installed_sent, or null. Calling MarkCassetteInstalledAsSent for it stamps that
        /// column, so the next read moves on to the following cassette. This property fills
        /// PayoutBillsInfos and CassetteRefill and leaves BillsInfos unset.
        /// </summary>
        public Cassette InstalledCassette {
            get {
                return ExecuteWithExceptionHandler(() => {
                    Cassette result = null;
                    using (var cmd = new SQLiteCommand("SELECT * FROM CASSETTES WHERE (time_installed_sent IS NULL AND time_installed IS NOT NULL) ORDER BY cass_id ASC LIMIT 1", Connection)) {
                        using (SQLiteDataReader dataReader = cmd.ExecuteReader()) {
                            if (dataReader.Read()) {
                                var cassId = dataReader.GetInt64(dataReader.GetOrdinal("cass_id"));
                                result = new Cassette {
                                    CassetteID = cassId,
                                    TimeInstalled = DbValueHelper.SafeValue<DateTime>(dataReader, "time_installed"),
                                    TimeRemoved = DbValueHelper.SafeValue<DateTime?>(dataReader, "time_removed"),
                                    Capacity = DbValueHelper.SafeValue<int>(dataReader, "capacity"),
                                    RemovedBy = DbValueHelper.SafeValue<int?>(dataReader, "removed_by"),
                                    PayoutBillsInfos = GetCassetteBillsInfo(cassId, true),
                                    CassetteRefill = GetCassetteRefill(cassId),
                                    IsPartialEncashment = DbValueHelper.SafeValue<bool>(dataReader, "is_partial_encashment")
                                };
                            }
                        }
                    }

                    return result;
                }
                );
            }
        }

        /// <summary>
        /// Count comes from GetCountByQuery with InstalledCassetteCountQuery rather than from the
        /// query above.
        /// </summary>
        public int InstalledCassetteCount => GetCountByQuery(InstalledCassetteCountQuery);

        /// <summary>
        /// Returns the lowest-numbered cassette with a removal still waiting to be sent, or null.
        /// That can be the cassette's own removal (time_removed set, time_removed_sent null) or a
        /// partial encashment with time_removed set and time_removed_sent null. The join only
        /// matches pending partial encashments, which puts them into the row.
        /// MarkCassetteRemovedAsSent stamps both tables and advances this property.
        /// </summary>
        public Cassette RemovedCassette
        {
            get
            {
                return ExecuteWithExceptionHandler(() =>
                    {
                        Cassette result = null;
                        // IFNULL prefers the cassette's own removal values and falls back to the
                        // pending partial encashment's. The CASE forces is_partial_encashment to 1
                        // whenever such a partial encashment joined. For example, cassette 8 still
                        // installed with an unsent partial encashment gives a row for cass 8 with
                        // the partial encashment's time_removed, removed_by and a flag of 1.
                        var query = @"SELECT c.cass_id
                                                        ,c.time_installed
                                                        ,IFNULL(c.time_removed, pe.time_removed) AS time_removed
                                                        ,c.time_installed_sent
                                                        ,IFNULL(c.time_removed_sent, pe.time_removed_sent) time_removed_sent
                                                        ,c.capacity
                                                        ,IFNULL(c.removed_by, pe.removed_by) AS removed_by
                                                        ,CASE WHEN pe.cass_id IS NOT NULL THEN 1 ELSE c.is_partial_encashment END AS is_partial_encashment
                                                FROM CASSETTES c
                                                LEFT JOIN PARTIAL_ENCASHMENTS pe ON pe.cass_id = c.cass_id AND pe.time_removed IS NOT NULL AND pe.time_removed_sent IS NULL
                                                WHERE (c.time_removed_sent IS NULL AND c.time_removed IS NOT NULL)
                                                        OR (pe.time_removed IS NOT NULL AND pe.time_removed_sent IS NULL)
                                                ORDER BY c.cass_id ASC LIMIT 1";

                        using (var cmd = new SQLiteCommand(query, Connection))
                        {
                            using (var dataReader = cmd.ExecuteReader())
                            {
                                // If neither kind of pending removal exists, no row comes back and
                                // null is returned.
                                if (dataReader.Read())
                                {
                                    var cassId = dataReader.GetInt64(dataReader.GetOrdinal("cass_id"));
                                    
                                    result = new Cassette
                                    {
                                        CassetteID = cassId,
                                        TimeInstalled = dataReader.GetDateTime(dataReader.GetOrdinal("time_installed")),
                                        TimeRemoved = DbValueHelper.SafeValue<DateTime?>(dataReader, "time_removed"),
                                        Capacity = DbValueHelper.SafeValue<int>(dataReader, "capacity"),
                                        RemovedBy = DbValueHelper.SafeValue<int?>(dataReader, "removed_by"),
                                        BillsInfos = GetLastCassetteBillsInfo(cassId, false),
                                        PayoutBillsInfos = GetCassetteBillsInfo(cassId, true),
                                        CassetteRefill = GetCassetteRefill(cassId),
                                        IsPartialEncashment = DbValueHelper.SafeValue<bool>(dataReader, "is_partial_encashment"),
                                        PayoutInfo = GetLastPayoutInfo(cassId)
                                    };
                                }
                            }
                        }

                        return result;
                    }
                    );
            }
        }

        /// <summary>
        /// Count comes from GetCountByQuery with RemovedCassetteCountQuery.
        /// </summary>
        public int RemovedCassetteCount => GetCountByQuery(RemovedCassetteCountQuery);


        /// <summary>
        /// Returns the cassette with the latest removal, counting both full removals and partial
        /// encashments, whether sent or not, or null if none. The ORDER BY uses the cassette's
        /// time_removed when set and otherwise the partial encashment's, with the higher cass_id
        /// breaking ties. For example, cassette 5 removed at 09:00 and cassette 6 still installed
        /// with a partial encashment at 11:00 give cassette 6, flagged as a partial encashment.
        /// Unlike RemovedCassette, PayoutInfo is not filled.
        /// </summary>
        public Cassette LastRemovedCassette {
            get {
                return ExecuteWithExceptionHandler(() => {
                    Cassette result = null;

                    const string query = @"SELECT c.cass_id
                                                        ,c.time_installed
                                                        ,IFNULL(c.time_removed, pe.time_removed) AS time_removed
                                                        ,c.time_installed_sent
                                                        ,IFNULL(c.time_removed_sent, pe.time_removed_sent) time_removed_sent
                                                        ,c.capacity
                                                        ,IFNULL(c.removed_by, pe.removed_by) AS removed_by
                                                        ,CASE WHEN pe.cass_id IS NOT NULL THEN 1 ELSE c.is_partial_encashment END AS is_partial_encashment
                                                FROM CASSETTES c
                                                LEFT JOIN PARTIAL_ENCASHMENTS pe ON pe.cass_id = c.cass_id 
                                                WHERE (c.time_removed IS NOT NULL OR pe.time_removed IS NOT NULL)
                                                ORDER BY COALESCE(c.time_removed, pe.time_removed) DESC, c.cass_id DESC
                                                LIMIT 1;";

                    using (var cmd = new SQLiteCommand(query, Connection)) {

                        using (SQLiteDataReader dataReader = cmd.ExecuteReader()) {
                            if (dataReader.Read()) {
                                var cassId = dataReader.GetInt64(dataReader.GetOrdinal("cass_id"));

                                result = new Cassette {
                                    CassetteID = cassId,
                                    TimeInstalled = dataReader.GetDateTime(dataReader.GetOrdinal("time_installed")),
                                    TimeRemoved = DbValueHelper.SafeValue<DateTime?>(dataReader, "time_removed"),
                                    Capacity = DbValueHelper.SafeValue<int>(dataReader, "capacity"),
                                    RemovedBy = DbValueHelper.SafeValue<int?>(dataReader, "removed_by"),
                                    BillsInfos = GetLastCassetteBillsInfo(cassId, false),
                                    PayoutBillsInfos = GetCassetteBillsInfo(cassId, true),
                                    CassetteRefill = GetCassetteRefill(cassId),
                                    IsPartialEncashment = DbValueHelper.SafeValue<bool>(dataReader, "is_partial_encashment")
                                };
                            }
                        }
                    }

                    return result;
                }
                );
            }
        }
        #region Methods
        /// <summary>
        /// Returns the cassette's time_removed, or null both when no row matches (ExecuteScalar
        /// gives null) and when the column is NULL (DBNull). The direct cast requires the provider
        /// to return the value as a DateTime.
        /// </summary>
        public DateTime? GetCassetteRemovedTime(long cassetteId) {
            return ExecuteWithExceptionHandler(() => {

                using (var cmd = new SQLiteCommand("SELECT time_removed FROM CASSETTES WHERE (cass_id = @cass_id)", Connection)) {
                    cmd.Parameters.AddWithValue("@cass_id", cassetteId);

                    var result = cmd.ExecuteScalar();
                    return result != DBNull.Value && result != null
                        ? (DateTime?)result
                        : null;
                }
            }
                );
        }

        /// <summary>
        /// Returns the latest time_removed among the cassette's partial encashments. SQLite sorts
        /// NULL below every value, so DESC puts NULLs last and null comes back only when no row
        /// exists or every time_removed is NULL.
        /// </summary>
        public DateTime? GetLastPartialEncashmentTime(long cassetteId)
        {
            return ExecuteWithExceptionHandler(() => {

                const string query = @"SELECT time_removed FROM PARTIAL_ENCASHMENTS WHERE (cass_id = @cass_id) ORDER BY time_removed DESC LIMIT 1;";
                using (var cmd = new SQLiteCommand(query, Connection)) {
                    cmd.Parameters.AddWithValue("@cass_id", cassetteId);

                    var result = cmd.ExecuteScalar();
                    return result != DBNull.Value && result != null
                        ? (DateTime?)result
                        : null;
                }
            }
                );
        }
        
        /// <summary>
        /// Stamps time_installed_sent with SQLite's CURRENT_TIMESTAMP (UTC) under _locker, which
        /// takes the cassette out of InstalledCassette. The update has no IS NULL guard, so calling
        /// it again overwrites the earlier stamp.
        /// </summary>
        public void MarkCassetteInstalledAsSent(long cassId) {
            ExecuteWithExceptionHandler(() => {
                lock (_locker) {
                    using (var cmd = new SQLiteCommand("UPDATE CASSETTES SET time_installed_sent = CURRENT_TIMESTAMP WHERE (cass_id = @cass_id)", Connection)) {
                        cmd.Parameters.Add("@cass_id", DbType.Int64);
                        cmd.Parameters["@cass_id"].Value = cassId;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            );
        }

        /// <summary>
        /// Both statements run in one command and stamp only rows that are removed but not yet
        /// sent. The cassette row and all of its pending partial encashments are marked together,
        /// and existing stamps are left unchanged on repeat calls. After this, RemovedCassette no
        /// longer returns this cassette unless a new removal occurs.
        /// </summary>
        public void MarkCassetteRemovedAsSent(long cassId)
        {
            ExecuteWithExceptionHandler(() => {
                lock (_locker)
                {
                    const string query = @"UPDATE CASSETTES
                                                    SET time_removed_sent = CURRENT_TIMESTAMP
                                                    WHERE cass_id = @cass_id
                                                    AND time_removed_sent IS NULL
                                                    AND time_removed IS NOT NULL;
                                                UPDATE PARTIAL_ENCASHMENTS
                                                    SET time_removed_sent = CURRENT_TIMESTAMP
                                                    WHERE cass_id = @cass_id
                                                    AND time_removed_sent IS NULL
                                                    AND time_removed IS NOT NULL;
                                                ";
                    using (var cmd = new SQLiteCommand(query, Connection))
                    {
                        cmd.Parameters.Add("@cass_id", DbType.Int64);
                        cmd.Parameters["@cass_id"].Value = cassId;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            );
        }

        /// <summary> Удалить кассету </summary>
        /// <param name="cassetteId"> Эта кассета будет удалена </param>
        public void DeleteCassette(long cassetteId) {
            // Only the CASSETTES row is deleted by this statement; BILLS and PARTIAL_ENCASHMENTS
            // rows with this cass_id are not touched by it.
            ExecuteWithExceptionHandler(() => {
                lock (_locker) {
                    using (var cmd = new SQLiteCommand("DELETE FROM CASSETTES WHERE (cass_id = @cass_id)", Connection)) {
                        cmd.Parameters.Add("@cass_id", DbType.Int64);
                        cmd.Parameters["@cass_id"].Value = cassetteId;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            );
        }

        /// <summary> Удаление отправленных выемок </summary>
        /// <param name="dateTime"> Дата для отсчета</param>
        public void DeleteSentCassettesForPeriod(DateTime dateTime) {
            // Deletes only cassettes removed strictly before dateTime whose removal has already
            // been stamped as sent. A cassette with no time_removed never matches, because
            // comparing NULL is never true, so open cassettes and unsent removals are kept
            // regardless of age.
            ExecuteWithExceptionHandler(() => {
                lock (_locker) {
                    using (var cmd = new SQLiteCommand("DELETE FROM CASSETTES WHERE (time_removed < @time_removed) AND (time_removed_sent IS NOT NULL)", Connection)) {
                        cmd.Parameters.Add("@time_removed", DbType.DateTime);
                        cmd.Parameters["@time_removed"].Value = dateTime;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            );
        }
        #endregion
    }
}
