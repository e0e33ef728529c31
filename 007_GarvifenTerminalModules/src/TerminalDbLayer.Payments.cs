/*
 * Stores and updates terminal payments in a SQLite database: the PAYMENTS table holds one row per
 * payment and the PAYMENTS_PARAMS table holds its named parameters. A payment's life runs through
 * OpenPayment, which inserts the row and its payment-parameter variables inside a transaction it
 * hands back, then ChangePayment while it is still open, then ClosePayment, which first merges
 * extra account properties and then stamps the close time once. Reading methods build Payment
 * objects from rows, and MarkPaymentAsSent records delivery. Most writers take the shared _locker
 * and run through ExecuteWithExceptionHandler on the one shared Connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Interfaces.Certificates;
using Interfaces.ClientService;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Payments;
using Garvifen.Terminal.Modules.Helper;
using System.Data.SQLite;
using Interfaces;
using Interfaces.DB;
using Utilities.ExtensionHelpers;

namespace Garvifen.Terminal.Modules
{
    partial class TerminalDbLayer
    {
        #region Private methods

        /// <summary>
        /// Runs a query supplied by the caller and turns only its first row into a Payment, or
        /// returns null when the query yields no rows. It then loads every PAYMENTS_PARAMS row of
        /// that pay_id into Params and signs the payment. Signing comes after Params is filled, so
        /// the signer sees the full parameter list.
        /// </summary>
        private Payment GetNcpToSend(string queryString)
        {
            return ExecuteWithExceptionHandler(() =>
                                                   {
                                                       Payment payment = null;

                                                       using (var command = new SQLiteCommand(queryString, Connection))
                                                           using (var reader = command.ExecuteReader())
                                                               if (reader.HasRows)
                                                               {
                                                                   reader.Read();
                                                                   payment = new Payment
                                                                   {
                                                                               PayID = reader.SafeValue<long>("pay_id"),
                                                                               ParentPayID = reader.SafeValue<long?>("parent_pay_id"),
                                                                   };
                                                                   // These assignments read columns by name from the
                                                                   // caller's query, so that query has to return every
                                                                   // one of these PAYMENTS columns.
                                                                   payment.PayMethodID = reader.SafeValue<int>("pay_method_id");
                                                                   payment.ServiceID = reader.SafeValue<int>("serv_id");
                                                                   payment.Properties = reader.SafeValue<String>("properties");
                                                                   payment.CashAmount = reader.SafeValue<decimal>("cash_amount");
                                                                   payment.PayAmount = reader.SafeValue<decimal>("pay_amount");
                                                                   payment.CommAmount = reader.SafeValue<decimal>("comm_amount");
                                                                   payment.TimeOpened = reader.SafeValue<DateTime>("time_opened");
                                                                   payment.TimeClosed = reader.SafeValue<DateTime>("time_closed");
                                                                   payment.StatusCodeId = reader.SafeValue<int?>("status_code_id");
                                                                   payment.PayDesc = reader.SafeValue<String>("pay_desc");
                                                                   payment.NcpId = reader.SafeValue<int?>("ncp_id");
                                                                   payment.CommId = reader.SafeValue<int?>("comm_id");
                                                                   payment.PaymentSource = reader.SafeValue<PaymentSource>("source_type");
                                                                   payment.UtmTags = reader.SafeValue<string>("utm_tags");
                                                                   payment.PaymentBatchId = reader.SafeValue<long?>("payment_batch_id");
                                                                   payment.PaymentBatchDataId = reader.SafeValue<long?>("payment_batch_data_id");
                                                               }

                                                       // With no row there is nothing to load parameters
                                                       // for or to sign, so the method stops here.
                                                       if (payment == null)
                                                           return null;
                                                       // The queryString argument is reused for the
                                                       // parameter query; the caller's text is no longer
                                                       // needed at this point.
                                                       queryString = "SELECT * FROM PAYMENTS_PARAMS WHERE (pay_id = @pay_id)";
                                                       using (var command = new SQLiteCommand(queryString, Connection))
                                                           {
                                                               command.Parameters.Add("@pay_id", DbType.Int64);
                                                               command.Parameters["@pay_id"].Value = payment.PayID;

                                                               using (var reader = command.ExecuteReader())
                                                                   while (reader.Read())
                                                                       payment.Params.Add(new PaymentParam(reader.GetInt64(reader.GetOrdinal("pay_id")), reader.GetString(reader.GetOrdinal("param_name")), reader.IsDBNull(reader.GetOrdinal("param_value")) ? null : reader.GetString(reader.GetOrdinal("param_value"))));
                                                           }

                                                       if (payment != null)
                                                           CertificateManager.SignPayment(payment);

                                                       return payment;
                                                   });
        }

        /// <summary>
        /// Returns the value of the PaymentCheck parameter of one payment. It returns null both
        /// when no such parameter row exists and when its value is NULL, so callers cannot tell
        /// these two cases apart.
        /// </summary>
        public string GetPaymentCheck(long payId)
        {
            return ExecuteWithExceptionHandler(
                () =>
                    {
                        using (var command = new SQLiteCommand("SELECT * FROM PAYMENTS_PARAMS WHERE (pay_id = @pay_id) AND (param_name = 'PaymentCheck') LIMIT 1", Connection))
                        {
                            command.Parameters.Add("@pay_id", DbType.Int64);
                            command.Parameters["@pay_id"].Value = payId;

                            using (var reader = command.ExecuteReader())
                                if (reader.Read())
                                    return reader.IsDBNull(reader.GetOrdinal("param_value")) ? null : reader.GetString(reader.GetOrdinal("param_value"));
                        }
                        return null;
                    });
        }

        #endregion

        #region Methods

        /// <summary>
        /// Inserts the PAYMENTS row for the service's PayId and one PAYMENTS_PARAMS row per
        /// payment-parameter variable. It returns the transaction without committing it, so the
        /// caller must commit or dispose it. When the caller passes a transaction, the writes join
        /// it and the caller keeps ownership even on failure. When none is passed, the method opens
        /// its own and disposes it if any step throws.
        /// </summary>
        public SQLiteTransaction OpenPayment(IClientService service, long? parentPayId = null, SQLiteTransaction transaction = null)
        {
            return ExecuteWithExceptionHandler(() =>
                                                   {
                                                       lock (_locker)
                                                       {
                                                           // открываем транзакцию
                                                           var ownTransaction = transaction == null;
                                                           if (ownTransaction)
                                                               transaction = Connection.BeginTransaction();
                                                           try
                                                           {

                                                           Logger.InfoFormat("PAY_ID = {0}", service.PayId);

                                                           // Cassette and NCP binding are exclusive: with an
                                                           // NCP id set, cass_id is NULL and ncp_id carries the
                                                           // id; without one, cass_id takes LastOpenCassetteId
                                                           // and ncp_id is NULL.
                                                           var ncpId = NcpContext?.NCPId != null
                                                                           ? (long?)null
                                                                           : (long?)LastOpenCassetteId;

                                                           // time_opened comes from PayOpenTime when it is set,
                                                           // otherwise from SQLite 'now', which is UTC. The %f
                                                           // format keeps milliseconds, for example '2000-01-01
                                                           // 10:20:30.125'.
                                                           using (var command = new SQLiteCommand(
                       @"INSERT INTO PAYMENTS (pay_id, parent_pay_id, cass_id, pay_method_id, serv_id, properties, cash_amount, pay_amount, comm_amount, time_opened, ncp_id, comm_id, source_type, utm_tags, payment_batch_id, payment_batch_data_id) VALUES (@pay_id, @parent_pay_id, @cass_id, @pay_method_id, @serv_id, @properties, @cash_amount, @pay_amount, @comm_amount, strftime('%Y-%m-%d %H:%M:%f', " + (service.PayOpenTime.HasValue ? "@time_opened" : "'now'") + "), @ncp_id, @comm_id, @source_type, @utm_tags, @payment_batch_id, @payment_batch_data_id)", Connection, transaction))
                                                           {
                                                               command.Parameters.Add("@pay_id", DbType.Int64);
                                                               command.Parameters["@pay_id"].Value = service.PayId;
                                                               command.Parameters.Add("@pay_method_id", DbType.Int32);
                                                               command.Parameters["@pay_method_id"].Value = service.PaymentMethod;
                                                               command.Parameters.Add("@serv_id", DbType.Int32);
                                                               command.Parameters["@serv_id"].Value = service.ServiceId;
                                                               command.Parameters.Add("@cash_amount", DbType.Currency);
                                                               command.Parameters["@cash_amount"].Value = service.TotalCashSum;
                                                               command.Parameters.Add("@pay_amount", DbType.Currency);
                                                               command.Parameters["@pay_amount"].Value = service.TotalPaySum;
                                                               command.Parameters.Add("@comm_amount", DbType.Currency);
                                                               command.Parameters["@comm_amount"].Value = service.TotalCommSum;
                                                               command.Parameters.Add("@properties", DbType.String);
                                                               command.Parameters["@properties"].Value = service.PropsStr;
                                                               command.Parameters.Add("@parent_pay_id", DbType.Int64);
                                                               command.Parameters["@parent_pay_id"].Value = parentPayId;
                                                               command.Parameters.Add("@cass_id", DbType.Int64);
                                                               command.Parameters["@cass_id"].Value = ncpId;
                                                               var commId = service.UsedCommission?.CommissionID;
                                                               // AddWithValue is used here because both values are
                                                               // nullable and no DbType is set for them.
                                                               command.Parameters.AddWithValue("@ncp_id", NcpContext?.NCPId);
                                                               command.Parameters.AddWithValue("@comm_id", commId);
                                                               command.Parameters.Add("@source_type", DbType.Int32);
                                                               command.Parameters["@source_type"].Value = service.PaymentSource;
                                                               command.Parameters.Add("@utm_tags", DbType.String);
                                                               command.Parameters["@utm_tags"].Value = service.UtmTags;

                                                               // The parameter is always added, but the SQL text
                                                               // refers to @time_opened only when PayOpenTime has a
                                                               // value.
                                                               command.Parameters.Add("@time_opened", DbType.DateTime);
                                                               command.Parameters["@time_opened"].Value = service.PayOpenTime;

                                                               command.Parameters.Add("@payment_batch_id", DbType.Int64);
                                                               command.Parameters["@payment_batch_id"].Value = service.PaymentBatchId;

                                                               command.Parameters.Add("@payment_batch_data_id", DbType.Int64);
                                                               command.Parameters["@payment_batch_data_id"].Value = service.PaymentBatchDataId;

                                                               command.ExecuteNonQuery();
                                                           }

                                                           // Only variables whose VarType passes
                                                           // IsIsPaymentParam are stored as parameters. They
                                                           // share the transaction, so the payment row and its
                                                           // parameters commit or roll back together.
                                                           foreach (var variable in service.Variables.Where(v => v.VarType.IsIsPaymentParam()))
                                                               InsertPaymentParam(service.PayId, variable.Name, variable.Value.SafeString(), transaction);

                                                           // The transaction is returned still open; nothing is
                                                           // committed inside this method.
                                                           return transaction;
                                                           }
                                                           catch
                                                           {
                                                               // Only a transaction opened here is disposed, which
                                                               // rolls back its uncommitted insert. A caller's
                                                               // transaction is left for the caller to handle, and
                                                               // the exception is rethrown in both cases.
                                                               if (ownTransaction)
                                                               {
                                                                   transaction.Dispose();
                                                                   transaction = null;
                                                               }
                                                               throw;
                                                           }
                                                       }
                                                   });
        }

        /// <summary>
        /// Inserts one parameter without a transaction, so the insert runs as its own statement on
        /// the connection.
        /// </summary>
        public void InsertPaymentParam(long payId, String paramName, String paramValue)
        {
            InsertPaymentParam(payId, paramName, paramValue, null);
        }

        /// <summary>
        /// Adds one PAYMENTS_PARAMS row. With a transaction it becomes part of that transaction's
        /// commit or rollback. Nothing here checks for an existing row with the same name.
        /// </summary>
        private void InsertPaymentParam(long payId, String paramName, String paramValue, SQLiteTransaction transaction)
        {
            ExecuteWithExceptionHandler(() =>
                                            {
                                                using (var command = new SQLiteCommand("INSERT INTO PAYMENTS_PARAMS (pay_id, param_name, param_value) VALUES (@pay_id, @param_name, @param_value)", Connection, transaction))
                                                {
                                                    command.Parameters.Add("@pay_id", DbType.Int64);
                                                    command.Parameters["@pay_id"].Value = payId;
                                                    command.Parameters.Add("@param_name", DbType.String);
                                                    command.Parameters["@param_name"].Value = paramName;
                                                    command.Parameters.Add("@param_value", DbType.String);
                                                    command.Parameters["@param_value"].Value = paramValue;

                                                    command.ExecuteNonQuery();
                                                }
                                            });
        }

        /// <summary>
        /// Closes an open payment once: the WHERE clause matches only rows whose time_closed is
        /// still NULL, so a second call changes nothing. A null statusCodeId keeps the stored
        /// status through ifnull. payDesc is always written, so a null payDesc clears any existing
        /// description.
        /// </summary>
        public void ClosePayment(long payId, int? statusCodeId = null, string payDesc = null, DateTime? timeClose = null, SQLiteTransaction transaction = null, IClientService service = null)
        {
            ExecuteWithExceptionHandler(() =>
                                            {
                                                lock (_locker)
                                                {
                                                    // The properties merge runs before the close, on the
                                                    // same transaction for its update. With a null
                                                    // service it returns at once.
                                                    UpdatePaymentProps(service, transaction); // чтобы потом обновить PAYMENTS
                                                    using (var command = new SQLiteCommand(@"UPDATE PAYMENTS SET 
                                                time_closed = strftime('%Y-%m-%d %H:%M:%S', " + (timeClose.HasValue ? "@time_closed" : "'now'") + @"), 
                                                status_code_id = ifnull(@status_code_id, status_code_id),
                                                pay_desc = @pay_desc 
                                           WHERE (pay_id = @pay_id AND time_closed IS NULL)", Connection, transaction))
                                                    {
                                                        command.Parameters.Add("@pay_id", DbType.Int64).Value = payId;
                                                        // A missing status is sent as DBNull so that ifnull
                                                        // in the SQL falls back to the current
                                                        // status_code_id.
                                                        command.Parameters.Add("@status_code_id", DbType.Int32).Value = statusCodeId.HasValue ? (object)statusCodeId.Value : DBNull.Value;
                                                        command.Parameters.Add("@pay_desc", DbType.String).Value = payDesc;
                                                        // With no timeClose the parameter is null, and the
                                                        // SQL uses 'now' instead of @time_closed.
                                                        command.Parameters.Add("@time_closed", DbType.DateTime).Value = timeClose.HasValue
                                                                                                                            ? (DateTime?)timeClose.Value.TrimMilliseconds()
                                                                                                                            : timeClose;

                                                        // ExecuteScalar is used only to run the UPDATE; its
                                                        // result is discarded.
                                                        command.ExecuteScalar();
                                                    }
                                                }
                                            });
        }

        /// <summary>
        /// Adds the service's AccNumProperties to the properties string saved in PAYMENTS, keeping
        /// saved values when keys clash. For example, saved {a=1, c=3} plus account properties
        /// {a=9, b=2} gives {a=1, b=2, c=3}: only b is new. The result is written back sorted by
        /// key.
        /// </summary>
        public void UpdatePaymentProps(IClientService service, SQLiteTransaction transaction = null)
        {
            // The method does nothing for a null service, a PayId of 0, or no account properties.
            if (service == null || service.PayId == 0 || !service.AccNumProperties.Any())
                return;
            // получаем ранее сохраненные Properties
            const string queryString = @"SELECT properties FROM PAYMENTS WHERE pay_id = @pay_id LIMIT 1";
            string savedPropStr = null;
            // The current properties are read on the connection without the transaction argument;
            // only the update below is given the transaction.
            using (var command = new SQLiteCommand(queryString, Connection))
            {
                command.Parameters.Add("@pay_id", DbType.Int64).Value = service.PayId;
                using (var reader = command.ExecuteReader())
                    if (reader.Read())
                        savedPropStr = reader.SafeValue<String>("properties");
            }
            // When nothing was saved earlier there is nothing to merge into, so the account
            // properties are not written at all.
            if (String.IsNullOrEmpty(savedPropStr))
                return;

            // составляем новый список Propetries
            var propertyDict = savedPropStr.GetParameterDictionary();
            if (!propertyDict.Any())
                return;
            // This flag avoids an UPDATE when every account key already existed in the saved
            // dictionary.
            var hasChanched = false;
            foreach (var prop in service.AccNumProperties) // сливаем два словаря псевдоним плательщика
            {
                if (!propertyDict.ContainsKey(prop.Key))
                {
                    propertyDict.Add(prop.Key, prop.Value);
                    hasChanched = true;
                }
            }
            if (!hasChanched)
                return;
            // Sorting by key gives the same string for the same set of properties, whatever order
            // they were added in.
            var newPropertiesStr = propertyDict.OrderBy(x => x.Key).GetPropsStr();

            const string queryString2 = @"UPDATE PAYMENTS SET
                                properties = @properties
                            WHERE pay_id = @pay_id";
            // Updates by pay_id alone, with no time_closed filter, so it also changes a payment
            // that is already closed.
            using (var command = new SQLiteCommand(queryString2, Connection, transaction))
            {
                command.Parameters.Add("@pay_id", DbType.Int64).Value = service.PayId;
                command.Parameters.Add("@properties", DbType.String).Value = newPropertiesStr;
                command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Passes the service's PayId, status and PayCloseTime to the full overload, together with
        /// the service itself so its account properties are merged first. No description is passed,
        /// so pay_desc is set to null.
        /// </summary>
        public void ClosePayment(IClientService service, SQLiteTransaction transaction)
        {
            ClosePayment(service.PayId, service.StatusCodeId, timeClose: service.PayCloseTime, transaction: transaction, service: service);
        }

        /// <summary>
        /// Overwrites the three amounts of a still-open payment; a closed payment is left
        /// unchanged. A null status keeps the stored one. This runs without a transaction, as a
        /// single statement.
        /// </summary>
        public void ChangePayment(long payId, int? statusCodeId, decimal cashAmount, decimal payAmount, decimal commissionAmount)
        {
            ExecuteWithExceptionHandler(() =>
                                            {
                                                lock (_locker)
                                                    using (var command = new SQLiteCommand("UPDATE PAYMENTS SET status_code_id = ifnull(@status_code_id, status_code_id), cash_amount = @cash_amount, pay_amount = @pay_amount, comm_amount = @comm_amount WHERE (pay_id = @pay_id AND time_closed IS NULL)", Connection))
                                                    {
                                                        command.Parameters.Add("@pay_id", DbType.Int64).Value = payId;
                                                        // The boxed int? carries the value; only the missing
                                                        // case needs DBNull so that ifnull keeps the old
                                                        // status.
                                                        command.Parameters.Add("@status_code_id", DbType.Int32).Value = statusCodeId.HasValue ? (object)statusCodeId : DBNull.Value;
                                                        command.Parameters.Add("@cash_amount", DbType.Currency).Value = cashAmount;
                                                        command.Parameters.Add("@pay_amount", DbType.Currency).Value = payAmount;
                                                        command.Parameters.Add("@comm_amount", DbType.Currency).Value = commissionAmount;

                                                        command.ExecuteNonQuery();
                                                    }
                                            });
        }

        /// <summary>
        /// Rewrites both timestamps of one payment, with milliseconds, in its own committed
        /// transaction. There is no time_closed or time_sent filter, so open, closed and sent
        /// payments all change. If the update throws, the using block disposes the uncommitted
        /// transaction.
        /// </summary>
        public void ChangePaymentTime(long payId, DateTime openTime, DateTime closeTime)
        {
            ExecuteWithExceptionHandler(() =>
            {
                // блокируем движение платежа во вне
                lock (_locker)
                {
                    // открываем транзакцию
                    using (var transaction = Connection.BeginTransaction())
                    {
                    // выполняем запрос на обновление
                    using (var command = new SQLiteCommand(@"UPDATE PAYMENTS 
                                            SET time_opened = strftime('%Y-%m-%d %H:%M:%f', @time_opened), 
                                                time_closed = strftime('%Y-%m-%d %H:%M:%f', @time_closed)
                                            WHERE pay_id = @pay_id", Connection, transaction))
                    {
                        command.Parameters.Add("@pay_id", DbType.Int64).Value = payId;
                        command.Parameters.Add("@time_opened", DbType.DateTime).Value = openTime;
                        command.Parameters.Add("@time_closed", DbType.DateTime).Value = closeTime;

                        command.ExecuteScalar();
                    }
                    // фиксируем транзакцию
                    transaction.Commit();
                    }
                }
            });
        }

        /// <summary>
        /// Lists unsent payments whose open or close time is at or after SQLite's current UTC time,
        /// with each payment's PaymentCheck value as Receipt. The timestamps are stored as
        /// 'YYYY-MM-DD HH:MM:SS' text, so the &gt;= tests compare strings in that format.
        /// </summary>
        public List<Payment> GetPaymentsWithBrokenOpenTime()
        {
            return ExecuteWithExceptionHandler(() =>
                                               {
                                                   lock (_locker)
                                                   {
                                                       var payments = new List<Payment>();

                                                       const string queryString = @"SELECT * FROM PAYMENTS p 
                                         LEFT JOIN PAYMENTS_PARAMS pp ON (p.pay_id = pp.pay_id) AND (pp.param_name = 'PaymentCheck')
                                         WHERE time_sent IS NULL AND (p.time_opened >= datetime('now') OR p.time_closed >= datetime('now'))
                                         ORDER BY p.time_closed DESC";

                                                       using (var command = new SQLiteCommand(queryString, Connection))
                                                           using (var reader = command.ExecuteReader())
                                                               if (reader.HasRows)
                                                                   while (reader.Read())
                                                                   {
                                                                       // Unlike GetNcpToSend, the payments built here get
                                                                       // no Params, no UtmTags and no signature.
                                                                       payments.Add(new Payment
                                                                       {
                                                                                    PayID = reader.SafeValue<long>("pay_id"),
                                                                                    ParentPayID = reader.SafeValue<long?>("parent_pay_id"),
                                                                                    PayMethodID = reader.SafeValue<int>("pay_method_id"),
                                                                                    ServiceID = reader.SafeValue<int>("serv_id"),
                                                                                    Properties = reader.SafeValue<String>("properties"),
                                                                                    CashAmount = reader.SafeValue<decimal>("cash_amount"),
                                                                                    PayAmount = reader.SafeValue<decimal>("pay_amount"),
                                                                                    CommAmount = reader.SafeValue<decimal>("comm_amount"),
                                                                                    TimeOpened = reader.SafeValue<DateTime>("time_opened"),
                                                                                    TimeClosed = reader.SafeValue<DateTime>("time_closed"),
                                                                                    StatusCodeId = reader.SafeValue<int?>("status_code_id"),
                                                                                    PayDesc = reader.SafeValue<String>("pay_desc"),
                                                                                    NcpId = reader.SafeValue<int?>("ncp_id"),
                                                                                    CommId = reader.SafeValue<int?>("comm_id"),
                                                                                    PaymentSource = reader.SafeValue<PaymentSource>("source_type"),
                                                                                    Receipt = reader.SafeValue<string>("param_value"),
                                                                                    PaymentBatchDataId = reader.SafeValue<long?>("payment_batch_data_id"),
                                                                                    PaymentBatchId = reader.SafeValue<long?>("payment_batch_id")
                                                                               });
                                                                   }

                                                       return payments;
                                                   }
                                               });
        }


        /// <summary>
        /// Counts through GetCountByQuery using the query text held in NotSentPaymentsCountQuery.
        /// </summary>
        public int NotSentPaymentsCount => GetCountByQuery(NotSentPaymentsCountQuery);

        /// <summary>
        /// Counts in the same way with the query held in AllNotSentPaymentsCountQuery.
        /// </summary>
        public int AllNotSentPaymentsCount => GetCountByQuery(AllNotSentPaymentsCountQuery);

        /// <summary>
        /// The query is rebuilt on each read, so it always uses the current LastCasetteId. A value
        /// of 0 drops the cassette filter and counts across all cassettes. For 17 the query ends
        /// with "AND p.cass_id = 17". The join keeps only payment methods whose pay_method_type_id
        /// is 1.
        /// </summary>
        private string CashPaymentsCount
        {
            get
            {
                var casstId = LastCasetteId;
                var cassetteCondition = casstId == 0 ? string.Empty : $"AND p.cass_id = {casstId}";
                return $"SELECT COUNT(1) as count FROM PAYMENTS AS p JOIN PAYMENT_METHOD_TYPES AS pmt ON pmt.pay_method_type_id = 1 WHERE p.pay_method_id = pmt.pay_method_id {cassetteCondition}";
            }
        }

        /// <summary>
        /// Runs the query text built by CashPaymentsCount.
        /// </summary>
        public int CashPaymentCount => GetCountByQuery(CashPaymentsCount);
        #endregion

        #region Public methods

        /// <summary>
        /// Stamps time_sent with the current UTC time and milliseconds, matching by pay_id alone.
        /// Calling it again overwrites the earlier time_sent.
        /// </summary>
        public void MarkPaymentAsSent(long payId)
        {
            ExecuteWithExceptionHandler(() =>
            {
                lock (_locker)
                {
                    using (var command = new SQLiteCommand("UPDATE PAYMENTS SET time_sent = strftime('%Y-%m-%d %H:%M:%f', 'now') WHERE (pay_id = @pay_id)", Connection))
                    {
                        command.Parameters.Add("@pay_id", DbType.Int64);
                        command.Parameters["@pay_id"].Value = payId;

                        command.ExecuteNonQuery();
                    }
                }
            });
        }

        /// <summary>
        /// Closes every payment that has no close time yet and returns how many rows changed.
        /// CURRENT_TIMESTAMP gives UTC in 'YYYY-MM-DD HH:MM:SS' form, without milliseconds.
        /// </summary>
        public int CloseAllPayments()
        {
            return ExecuteWithExceptionHandler(() =>
                                                   {
                                                       lock (_locker)
                                                       {
                                                           // закрываем платежи без выставления в них времени time_sent (последнее требуется для платежей без текущего времени, например, возврат) 
                                                           using (var command = new SQLiteCommand(@"UPDATE PAYMENTS SET time_closed = CURRENT_TIMESTAMP WHERE time_closed IS NULL", Connection))
                                                               return command.ExecuteNonQuery();
                                                       }
                                                   });
        }

        /// <summary>
        /// Closes open payments opened at least olderThen ago and returns the row count.
        /// TotalMinutes is cut to whole minutes: 90.7 minutes becomes 90, and anything under one
        /// minute becomes 0, which matches every open payment opened up to now.
        /// </summary>
        public int CloseAllPaymentsOlderThen(TimeSpan olderThen)
        {
            return ExecuteWithExceptionHandler(() =>
                                                   {
                                                       lock (_locker)
                                                       {
                                                           int min = (int)olderThen.TotalMinutes;

                                                           // закрываем платежи без выставления в них времени time_sent (последнее требуется для платежей без текущего времени, например, возврат) 
                                                           using (var command = new SQLiteCommand($"UPDATE PAYMENTS SET time_closed = CURRENT_TIMESTAMP WHERE time_closed IS NULL AND time_opened <= datetime('now','-{min} minutes') ", Connection))
                                                               return command.ExecuteNonQuery();
                                                       }
                                                   });
        }

        /// <summary>
        /// Sets cass_id to cassId on every BILLS row whose cass_id is 0 and returns how many rows
        /// changed. Rows already bound to a cassette keep their value.
        /// </summary>
        public int BindAllNullCassettePaymentsToLastCassette(long cassId)
        {
            return ExecuteWithExceptionHandler(() =>
                                                {
                                                    lock (_locker)
                                                    {
                                                        using (var command = new SQLiteCommand($"UPDATE BILLS SET cass_id = {cassId} WHERE cass_id = 0", Connection))
                                                            return command.ExecuteNonQuery();
                                                    }
                                                });
        }
        #endregion
    }
}
