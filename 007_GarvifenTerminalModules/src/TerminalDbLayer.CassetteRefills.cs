/*
 * Stores and reads several kinds of records in the terminal's SQLite database over the shared
 * Connection: cassette refills, partial encashments, bill movement history, payment-signing
 * certificates and peripheral device records. Several writers take _locker so that sequences of
 * statements run without interleaving with other locked writers on the same connection, such as a
 * parent row followed by child rows keyed by last_insert_rowid(). Partial encashment and
 * movement-history lookups are scoped to LastOpenCassetteId, and the history lookup also to
 * LastPartialEncashId, so those values must be current before these methods run. Private keys are
 * stored in the form returned by Certificates.EncryptAesBase64. A row whose key raises a
 * CryptographicException on reading is deleted.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using Interfaces.DB;
using Garvifen.Terminal.Modules.Helper;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Payouts;
using System.Data;
using System.Data.Common;
using System.Security.Cryptography.X509Certificates;
using Garvifen.BusinessObjects.Certificates;
using Interfaces.Device;
using System.Collections.Concurrent;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer : ITerminalDbLayer
    {
        #region Bills handling

        /// <summary>
        /// Заправка кассеты
        /// </summary>
        /// <param name="cassId"></param>
        /// <param name="bills"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public SQLiteTransaction RefillCassette(long cassId, IEnumerable<PayoutBillInfo> bills, SQLiteTransaction transaction = null)
        {
            // The lock covers both a caller-supplied transaction and one begun here, so the refill
            // header and its bill rows are written as one uninterrupted sequence on the shared
            // connection.
            lock (_locker)
            {
                // When no transaction is passed, one is started here and returned. The caller then
                // owns it and must commit or roll it back, since this method does neither. Passing
                // an existing transaction lets a refill join a larger unit of work.
                if (transaction == null)
                {
                    transaction = Connection.BeginTransaction();
                }

                // A null or empty bill list writes nothing, yet a transaction is still returned,
                // and begun if none was given.
                if (bills != null && bills.Any())
                {
                    // Merges entries of the same denomination, so inputs of 100 x 5 and 100 x 3
                    // become one row of 100 x 8. The query is deferred and is enumerated both by
                    // the sum and by the insert loop, so bills must yield the same items each time
                    // it is walked.
                    var billsList = bills
                                        .GroupBy(x => x.Denomination)
                                        .Select(group => new { Denom = group.Key, Count = group.Sum(x => x.BillsCount) });

                    // The refill total is the sum of denomination times count over the grouped
                    // rows. For example, 100 x 8 plus 50 x 2 gives 900.
                    var amount = billsList.Sum(x => x.Count * x.Denom);

                    var insertedId = 0;

                    // The INSERT and SELECT last_insert_rowid() run as one command, so
                    // ExecuteScalar returns the id of the refill row just created. That id keys
                    // the REFILL_BILLS rows written below.
                    string sqlCassBalanceRefill = "INSERT INTO CASSETTE_REFILLS (cass_id, amount, reg_date)" +
                                        "VALUES (@cass_id, @amount, CURRENT_TIMESTAMP);SELECT last_insert_rowid()";
                    using (var command = new SQLiteCommand(sqlCassBalanceRefill, Connection, transaction))
                    {
                        command.Parameters.AddWithValue("@cass_id", cassId);
                        command.Parameters.AddWithValue("@amount", amount);
                        insertedId = Convert.ToInt32(command.ExecuteScalar());
                    }

                    // If no id came back, no per-denomination rows are written and only the header
                    // row exists.
                    if (insertedId != 0)
                    {
                        foreach (var item in billsList)
                        {
                            // One REFILL_BILLS row is written per grouped denomination, each
                            // carrying both the refill id and the cassette id.
                            string sqlRefillBills = "INSERT INTO REFILL_BILLS (refill_id, cass_id, denomination, count)" +
                                    "VALUES (@refill_id, @cass_id, @denomination, @count);";
                            using (var command = new SQLiteCommand(sqlRefillBills, Connection))
                            {
                                command.Parameters.AddWithValue("@refill_id", insertedId);
                                command.Parameters.AddWithValue("@cass_id", cassId);
                                command.Parameters.AddWithValue("@denomination", item.Denom);
                                command.Parameters.AddWithValue("@count", item.Count);
                                command.ExecuteNonQuery();
                            }


                        }
                    }
                }

                // Returned so the caller can add further statements or commit.
                return transaction;
            }
        }

        /// <summary>
        /// Returns null when the cassette has no refill row. Otherwise it returns one refill
        /// together with its bill breakdown.
        /// </summary>
        public CassetteRefill GetCassetteRefill(long cassetteId)
        {
            CassetteRefill result = null;
            var query = "SELECT * FROM CASSETTE_REFILLS WHERE cass_id = @cass_id ORDER BY refill_id ASC";

            using (var command = new SQLiteCommand(query, Connection))
            {
                command.Parameters.AddWithValue("@cass_id", cassetteId);

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    // Only the first row is read, and because of the ascending order on refill_id
                    // that is the oldest refill of the cassette.
                    if (reader.Read())
                    {
                        // GetRefillBills runs a second command on the same connection while this
                        // reader is still open. The refill_id read here is what ties the two
                        // tables together.
                        result = new CassetteRefill()
                        {
                            CassId = reader.SafeValue<long>("cass_id"),
                            Amount = reader.SafeValue<decimal>("amount"),
                            RegDate = reader.SafeValue<DateTime>("reg_date"),
                            RefillBills = GetRefillBills(reader.SafeValue<int>("refill_id"))
                        };
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Отримання купюр по заправці 
        /// </summary>
        /// <param name="refillId"></param>
        /// <returns></returns>
        public List<BillsInfo> GetRefillBills(int refillId)
        {
            // Every REFILL_BILLS row of the refill is returned. An unknown id yields an empty
            // list, not null.
            var resultList = new List<BillsInfo>();

            var query = "SELECT denomination, count FROM REFILL_BILLS WHERE refill_id = @refill_id ";

            using (var command = new SQLiteCommand(query, Connection))
            {
                command.Parameters.AddWithValue("@refill_id", refillId);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var billsInfo = new BillsInfo()
                        {
                            Denomination = reader.SafeValue<decimal>("denomination"),
                            BillsCount = reader.SafeValue<int>("count")

                        };
                        resultList.Add(billsInfo);
                    }
                }
            }
            return resultList;
        }

        #endregion Bills handling
        /// <summary>
        /// Сделать частичную инкассацию
        /// </summary>
        /// <param name="userId">Оператор который снял</param>
        /// <param name="dateTime">Дата и время</param>
        /// <returns></returns>
        public void ToCarryOutPartialEncashment(int userId, DateTime dateTime)
        {
            // The insert and the bill update run inside ExecuteWithExceptionHandler and under
            // _locker, so other writers that take _locker cannot run between the two steps.
            ExecuteWithExceptionHandler(() =>
            {
                lock (_locker)
                {
                    // Read once, so the encashment header and the bill update both use the same
                    // cassette id.
                    long cassetteId = LastOpenCassetteId;

                    int partialEncashmentId = 0;

                    string sqlPartialEncashment = "INSERT INTO PARTIAL_ENCASHMENTS (cass_id, time_removed, removed_by)" +
                   "VALUES (@cass_id, @time_removed, @removed_by);" +
                   "SELECT last_insert_rowid();";
                    using (var command = new SQLiteCommand(sqlPartialEncashment, Connection))
                    {
                        command.Parameters.Add("@cass_id", DbType.Int64);
                        command.Parameters["@cass_id"].Value = cassetteId;

                        command.Parameters.Add("@time_removed", DbType.DateTime);
                        // Copying through Ticks keeps the clock value but gives a DateTime of
                        // Unspecified kind. The bill update below receives dateTime with its
                        // original kind.
                        command.Parameters["@time_removed"].Value = new DateTime(dateTime.Ticks);

                        command.Parameters.Add("@removed_by", DbType.Int32);
                        command.Parameters["@removed_by"].Value = userId;

                        // ExecuteScalar returns last_insert_rowid() from the same batch, giving
                        // the new partial encashment id.
                        partialEncashmentId = Convert.ToInt32(command.ExecuteScalar());
                    }

                    // Every bill of the cassette still open for encashment is then stamped with
                    // this id and time.
                    AttachBillsToPartialEncashment(cassetteId, partialEncashmentId, dateTime);
                }
            });
        }

        /// <summary>
        /// Помечает принятые купюры как инкассированные
        /// </summary>
        /// <param name="cassetteId"></param>
        /// <param name="partialEncashmentId"></param>
        /// <param name="encashmentTime"></param>
        public void AttachBillsToPartialEncashment(long cassetteId, int partialEncashmentId, DateTime encashmentTime)
        {
            // Only bills of the cassette that are not yet encashed, not tied to a payout and not
            // flagged as in a payout are marked, and a NULL is_in_payout counts as not in a
            // payout. Bills encashed earlier keep their first encashment, so a second call leaves
            // them alone. The method takes no lock itself; ToCarryOutPartialEncashment calls it
            // while holding _locker.
            const string sql = "UPDATE BILLS " +
                          "  SET  encashment_time = @encashment_time " +
                          "      ,partial_encashment_id = @partial_encashment_id " +
                          "WHERE encashment_time IS NULL " +
                          "       AND cass_id = @cass_id " +
                          "       AND payout_id IS NULL " +
                          "      AND (is_in_payout IS NULL OR is_in_payout = 0) ";

            using (var command = new SQLiteCommand(sql, Connection))
            {
                command.Parameters.Add("@cass_id", DbType.Int64);
                command.Parameters["@cass_id"].Value = cassetteId;

                command.Parameters.Add("@encashment_time", DbType.DateTime);
                command.Parameters["@encashment_time"].Value = encashmentTime;

                command.Parameters.Add("@partial_encashment_id", DbType.Int32);
                command.Parameters["@partial_encashment_id"].Value = partialEncashmentId;

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Получить список движения купюр
        /// </summary>
        /// <returns></returns>
        public IList<BillMoveHistory> GetBillsMoveHistory()
        {
            var list = new List<BillMoveHistory>();

            // Limits rows to the open cassette and to the current partial encashment period. When
            // there has been no partial encashment, both sides are NULL and the first branch
            // matches. Otherwise only rows with that exact id match. A plain equality would not
            // do, because NULL = NULL is not true in SQL.
            const string sql = "SELECT * FROM PAYOUT_BILLS_MOVE_HISTORY WHERE cass_id = @cass_id " +
                "      AND ((@last_partial_encashment_id IS NULL AND last_partial_encashment_id IS NULL) " +
                "           OR (last_partial_encashment_id = @last_partial_encashment_id)) ";

            // Both values are taken before the query runs and without a lock, so they reflect the
            // state at the moment of the call.
            long cassId = LastOpenCassetteId;
            long? lastPartialEncashId = LastPartialEncashId;

            using (var command = new SQLiteCommand(sql, Connection))
            {
                command.Parameters.AddWithValue("@cass_id", cassId);
                command.Parameters.Add("@last_partial_encashment_id", DbType.Int64);
                // A missing id is sent as DBNull.Value, which makes @last_partial_encashment_id IS
                // NULL true in the query.
                command.Parameters["@last_partial_encashment_id"].Value = (lastPartialEncashId != null) ? (object)lastPartialEncashId.Value : DBNull.Value;

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var info = new BillMoveHistory
                        {
                            PayoutBillsMoveHistoryId = reader.SafeValue<long>("payout_bills_move_history_id"),
                            CassId = reader.SafeValue<long>("cass_id"),
                            Denomination = reader.SafeValue<decimal>("denomination"),
                            Count = reader.SafeValue<int>("count"),
                            LastPartialEncashmentId = reader.SafeValue<long?>("last_partial_encashment_id"),
                            MoveTypeId = reader.SafeValue<int>("move_type_id"),
                            UpdatedAt = reader.SafeValue<DateTime>("updated_at")
                        };

                        list.Add(info);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Получить не отправленные записи движения купюр
        /// </summary>
        /// <returns></returns>
        public IList<BillMoveHistory> GetBillsMoveHistoryToSend()
        {
            // The lock is held while rows are read, so MarkBillsMoveHistoryAsSend, which also
            // locks, cannot stamp rows in the middle of this read.
            lock (_locker)
            {
                var list = new List<BillMoveHistory>();

                // Picks unsent rows of every cassette whose updated_at is more than one minute
                // older than local time now, so a row changed within the last minute waits for a
                // later call. The comparison assumes updated_at holds local time.
                const string sql = "SELECT * FROM PAYOUT_BILLS_MOVE_HISTORY WHERE time_send IS NULL " +
                "      AND datetime('now', 'localtime') > datetime(updated_at, '+1 minute') ";

                long cassId = LastOpenCassetteId;
                long? lastPartialEncashId = LastPartialEncashId;

                using (var command = new SQLiteCommand(sql, Connection))
                {
                    command.Parameters.AddWithValue("@cass_id", cassId);
                    command.Parameters.Add("@last_partial_encashment_id", DbType.Int64);
                    command.Parameters["@last_partial_encashment_id"].Value = (lastPartialEncashId != null) ? (object)lastPartialEncashId.Value : DBNull.Value;

                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var info = new BillMoveHistory
                            {
                                PayoutBillsMoveHistoryId = reader.SafeValue<long>("payout_bills_move_history_id"),
                                CassId = reader.SafeValue<long>("cass_id"),
                                Denomination = reader.SafeValue<decimal>("denomination"),
                                Count = reader.SafeValue<int>("count"),
                                LastPartialEncashmentId = reader.SafeValue<long?>("last_partial_encashment_id"),
                                MoveTypeId = reader.SafeValue<int>("move_type_id"),
                                UpdatedAt = reader.SafeValue<DateTime>("updated_at")
                            };

                            list.Add(info);
                        }
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Отметить записи движения купюр как отправленные
        /// </summary>
        /// <param name="payoutBillsMoveHistoryIds"></param>
        /// <returns></returns>
        public void MarkBillsMoveHistoryAsSend(IEnumerable<long> payoutBillsMoveHistoryIds)
        {
            lock (_locker)
            {
                long cassId = LastOpenCassetteId;
                long? lastPartialEncashId = LastPartialEncashId;

                // The ids are written straight into the IN list, so ids 4, 7 and 9 give IN
                // (4,7,9). Every listed row gets the same local send time, and a row already sent
                // is stamped again.
                var sql = "UPDATE PAYOUT_BILLS_MOVE_HISTORY SET time_send = datetime('now', 'localtime')" +
                          "WHERE payout_bills_move_history_id IN (" + string.Join(",", payoutBillsMoveHistoryIds.Select(x => x.ToString()).ToArray()) + "); ";

                using (var command = new SQLiteCommand(sql, Connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// certType defaults to 1. The certificate argument is handed as is, null included, to both
        /// Certificates.EncryptAesBase64 and Certificates.DecryptAesBase64.
        /// </summary>
        public void InsertSignCertificate(string privateKey, string publicKey, string serialNum, byte certType = 1, X509Certificate2 certificate = null)
        {
            ExecuteWithExceptionHandler(() =>
            {
                lock (_locker)
                {
                    string privateKeyEncrypted = Certificates.EncryptAesBase64(privateKey, certificate);

                    // Проверка что зашифрованно-расшифрованный ключ равен исходному
                    string privateKeyDecrypted = Certificates.DecryptAesBase64(privateKeyEncrypted, certificate);
                    // On mismatch the method throws before the INSERT, so no row is stored that
                    // this same certificate could not turn back into the original key.
                    if (privateKey != privateKeyDecrypted)
                    {
                        throw new Exception("Не вдалося зашифрувати ключ для підпису платежів.");
                    }

                    // Each call adds a new row instead of replacing one. GetPaymentSignCertificate
                    // treats the row with the highest certificate_id as current.
                    using (var command = new SQLiteCommand("INSERT INTO CERTIFICATES (cert_type, private_key, public_key, sn) VALUES (@cert_type, @private_key, @public_key, @sn)", Connection))
                    {
                        command.Parameters.Add("@cert_type", DbType.Byte);
                        command.Parameters["@cert_type"].Value = certType;

                        command.Parameters.Add("@private_key", DbType.String);
                        command.Parameters["@private_key"].Value = privateKeyEncrypted;

                        command.Parameters.Add("@public_key", DbType.String);
                        command.Parameters["@public_key"].Value = publicKey;

                        command.Parameters.Add("@sn", DbType.String);
                        command.Parameters["@sn"].Value = serialNum;

                        command.ExecuteNonQuery();
                    }
                }
            });
        }

        /// <summary>
        /// Returns null when Certificates.GetTerminalCertificate() returns null or when the table
        /// is empty. Otherwise it returns the newest row with its private key passed through
        /// DecryptAesBase64 using cert.
        /// </summary>
        public PaymentSignCertificate GetPaymentSignCertificate(X509Certificate2 cert = null)
        {
            return this.ExecuteWithExceptionHandler(() =>
            {
                if (Certificates.GetTerminalCertificate() == null)
                {
                    return null;
                }

                PaymentSignCertificate paymentSignCertificate = null;
                // certID is assigned in the initializer before PrivateKey, because initializer
                // members are set in order. So if decryption throws, the catch block knows which
                // row failed.
                int certID = 0;

                try
                {
                    using (var command = new SQLiteCommand("SELECT * FROM CERTIFICATES ORDER BY certificate_id DESC LIMIT 1", Connection))
                    {
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                reader.Read();
                                paymentSignCertificate = new PaymentSignCertificate
                                {
                                    CertificateId = (certID = reader.SafeValue<int>("certificate_id")),
                                    CertificateType = reader.SafeValue<byte>("cert_type"),
                                    PrivateKey = Certificates.DecryptAesBase64(reader.SafeValue<string>("private_key"), cert),
                                    PublicKey = reader.SafeValue<string>("public_key"),
                                    TimeCreated = reader.SafeValue<DateTime>("time_created"),
                                    TimeSent = reader.SafeValue<DateTime?>("time_sent"),
                                    SerialNum = reader.SafeValue<string>("sn")
                                };
                            }
                        }
                    }
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    // If the exception came before any id was read, certID is still 0 and nothing
                    // is deleted. Otherwise the failing row is logged and deleted. The exception
                    // is rethrown in both cases, and the next call reads the newest remaining row.
                    if (certID != 0)
                    {
                        Logger.Error(ex.Message, ex);
                        Logger.Error(string.Format("Видаляємо сертифікат ({0}) так як неможливо отримати ключі сертифіката.", certID));
                        DeletePaymentSignCertificate(certID);
                    }

                    throw ex;
                }

                return paymentSignCertificate;
            });
        }
        /// <summary>
        /// Removes one certificate row by id; an unknown id deletes nothing.
        /// </summary>
        public void DeletePaymentSignCertificate(int paymentSignCertificateId)
        {
            ExecuteWithExceptionHandler(() =>
            {
                using (var command = new SQLiteCommand("DELETE FROM CERTIFICATES WHERE certificate_id = @certificate_id;", Connection))
                {
                    command.Parameters.Add("@certificate_id", DbType.Int32);
                    command.Parameters["@certificate_id"].Value = paymentSignCertificateId;
                    command.ExecuteNonQuery();
                }
            });
        }
        /// <summary>
        /// Empties the CERTIFICATES table. Any exception that escapes ExecuteWithExceptionHandler
        /// is logged and swallowed here, so the caller gets no error.
        /// </summary>
        public void DeleteAllPaymentSignCertificate()
        {
            try
            {
                ExecuteWithExceptionHandler(() =>
                {
                    using (var command = new SQLiteCommand("DELETE FROM CERTIFICATES; ", Connection))
                    {
                        command.ExecuteNonQuery();
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }
        /// <summary>
        /// CURRENT_TIMESTAMP in SQLite is UTC, whereas the movement history send time is written in
        /// local time.
        /// </summary>
        public void MarkPaymentSignCertificateAsSent(int paymentSignCertificateId)
        {
            ExecuteWithExceptionHandler(() =>
            {
                using (var command = new SQLiteCommand("UPDATE CERTIFICATES SET time_sent = CURRENT_TIMESTAMP WHERE certificate_id = @certificate_id; ", Connection))
                {
                    command.Parameters.Add("@certificate_id", DbType.Int32);
                    command.Parameters["@certificate_id"].Value = paymentSignCertificateId;
                    command.ExecuteNonQuery();
                }
            });
        }

        /// <summary>
        /// Добавляет запись в таблицу KIOSK_DEVICES, если запись о персифирики с запрошеными параметрами
        /// не найдена либо если фпарметры изменились. в случае если серийный номер не 
        /// однозначный (возвращаем из инициализации дэфэлтову строку как sn) - вернёт false.
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="deviceModel"></param>
        /// <param name="deviceSerial"></param>
        /// <returns></returns>
        public bool AddToKioskDevices(
            DeviceType deviceType,
            string deviceModel, string deviceSerial, string deviceDescription,
            bool сheckLastNonEmptySerialNumber = false, string extraParams = null)
        {
            // Nulls become empty strings so the comparisons below treat a missing value and an
            // empty one as equal.
            lock (_locker)
            {
                deviceModel = deviceModel ?? string.Empty;
                deviceSerial = deviceSerial ?? string.Empty;
                deviceDescription = deviceDescription ?? string.Empty;
                extraParams = extraParams ?? string.Empty;

                // Fetches the most recent row of this device type. With
                // сheckLastNonEmptySerialNumber set, rows with a NULL or empty serial are skipped,
                // so the comparison is made against the last non-empty serial.
                string sql = "SELECT kiosk_dev_id, dev_model, dev_serial, dev_description, time_removed, extra_params " +
                                    "FROM KIOSK_DEVICES " +
                                    "WHERE (dev_type_id = @dev_type_id) " +
                                    (сheckLastNonEmptySerialNumber ? "AND IFNULL(LENGTH(dev_serial), 0) != 0" : string.Empty) +
                                    " ORDER BY kiosk_dev_id DESC LIMIT 1";

                var isDevicesExist = false;
                long lastDevId = 0;
                var lastModel = string.Empty;
                var lastSerial = string.Empty;
                var lastDescription = string.Empty;
                var lastExtraParams = string.Empty;
                var deviceTypeId = Convert.ToInt32(deviceType);
                DateTime? lastTimeRemoved = null;

                using (var command = new SQLiteCommand(sql, Connection))
                {
                    command.Parameters.Add("@dev_type_id", DbType.Int32);
                    command.Parameters["@dev_type_id"].Value = deviceTypeId;

                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();
                            isDevicesExist = true;
                            lastDevId = reader.SafeValue<long>("kiosk_dev_id");
                            // These three columns are read with GetString, which throws on a NULL
                            // value, so the row found must hold text in each. extra_params goes
                            // through SafeValue instead.
                            lastModel = reader.GetString(reader.GetOrdinal("dev_model"));
                            lastSerial = reader.GetString(reader.GetOrdinal("dev_serial"));
                            lastDescription = reader.GetString(reader.GetOrdinal("dev_description"));
                            lastTimeRemoved = reader.SafeValue<DateTime?>("time_removed");
                            lastExtraParams = reader.SafeValue<string>("extra_params");
                        }
                    }

                    // A new row is needed when none exists or when model, serial or description
                    // differ. A row marked as removed also forces an insert, but only when empty
                    // serials are not being skipped. A change in extra_params alone never inserts.
                    // Example: identical data, time_removed set and the flag false gives true.
                    var needToInsert = !isDevicesExist
                                    || lastModel != deviceModel
                                    || lastSerial != deviceSerial
                                    || lastDescription != deviceDescription
                                    || (lastTimeRemoved != null && !сheckLastNonEmptySerialNumber);

                    // True when the three compared fields all match. Together with needToInsert,
                    // that means the insert was caused only by the removed mark, or by a first
                    // record with all inputs empty.
                    bool doNotUpdateSerial = (lastSerial == deviceSerial && lastModel == deviceModel && lastDescription == deviceDescription);

                    if (needToInsert)
                    {
                        const string addSql = "INSERT INTO KIOSK_DEVICES (dev_type_id, dev_model, dev_serial, dev_description, extra_params) " +
                                              "VALUES (@dev_type_id, @dev_model, @dev_serial, @dev_description, @extra_params)";

                        using (var addCommand = new SQLiteCommand(addSql, Connection))
                        {
                            addCommand.Parameters.Add("@dev_type_id", DbType.Int32);
                            addCommand.Parameters["@dev_type_id"].Value = deviceTypeId;

                            addCommand.Parameters.Add("@dev_model", DbType.String);
                            addCommand.Parameters["@dev_model"].Value = deviceModel;

                            addCommand.Parameters.Add("@dev_serial", DbType.String);
                            addCommand.Parameters["@dev_serial"].Value = deviceSerial;

                            addCommand.Parameters.Add("@dev_description", DbType.String);
                            addCommand.Parameters["@dev_description"].Value = deviceDescription;

                            addCommand.Parameters.Add("@extra_params", DbType.String);
                            addCommand.Parameters["@extra_params"].Value = extraParams;

                            addCommand.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        // With no insert, a changed extra_params is written onto the existing row
                        // through UpdateExtraParams, so no new history row is created.
                        if (lastExtraParams != extraParams)
                        {
                            UpdateExtraParams(lastDevId, extraParams);
                        }
                    }

                    // True only when a row was inserted because model, serial or description
                    // changed, or for a first record with some non-empty field. A re-insert after
                    // removal with identical data returns false, as does an update of extra_params
                    // alone.
                    return needToInsert && !doNotUpdateSerial;
                }
            }
        }
    }
}
