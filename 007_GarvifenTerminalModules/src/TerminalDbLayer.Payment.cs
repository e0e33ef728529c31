/*
 * Records bills and payment amounts, queues and tracks payment notifications, and loads child
 * payments from the terminal's SQLite database. AddPaymentBill can join a transaction the caller
 * already holds or open a new one, and either way it returns that transaction for the caller to
 * finish. Notifications move through a simple cycle: CreatePaymentNotification adds one,
 * NotificationToSend picks one unsent row, and MarkPaymentNotificationAsSent stamps time_sent.
 * NotSendPaymentNotificationCount reports how many remain. Writes that change shared rows take
 * _locker, and most calls run through ExecuteWithExceptionHandler.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Payments;
using Garvifen.Terminal.Modules.Helper;

namespace Garvifen.Terminal.Modules
{
    // ReSharper disable once InconsistentNaming
    internal partial class TerminalDbLayer
    {
        /// <summary>
        /// Inserts one bill into the cassette that is open now and writes the payment's running
        /// totals in the same transaction. The bill row is filed under parentPayId when one is
        /// given, otherwise under payId. The PAYMENTS update always targets payId itself. The
        /// transaction is returned uncommitted, and the caller must commit and dispose it.
        /// </summary>
        public SQLiteTransaction AddPaymentBill(SQLiteTransaction transaction, long payId, long? parentPayId, decimal denomination, decimal cashAmount, decimal payAmount, decimal commAmount, BillType billType, bool storedInPayout = false, int? unsuccessfulTries = null, bool fake = false)
        {
            return ExecuteWithExceptionHandler(() =>
            {
                lock (_locker)
                {
                    Logger.DebugFormat("Добавляем купюру в БД (payid={0}, denom={1}", payId, denomination);

                    // Remembers whether the transaction was created here. If an error occurs, only
                    // a transaction created here is disposed; one passed in by the caller is left
                    // for the caller to roll back or reuse.
                    var ownsTransaction = transaction == null;
                    if (transaction == null)
                    {
                        transaction = Connection.BeginTransaction();
                    }

                    try
                    {

                    // The cassette id is read inside the lock and the transaction, so the bill
                    // goes to the cassette that is open at the moment of insertion.
                    var openCassetteId = LastOpenCassetteId;

                    using (
                        var sqLiteCommand =
                            new SQLiteCommand(
                                "INSERT INTO BILLS (pay_id, cass_id, denomination, unsuccessful_tries, fake, bill_type_id, is_in_payout) VALUES (@pay_id, @cass_id, @denomination, @unsuccessful_tries,@fake,@bill_type_id, @is_in_payout)",
                                Connection, transaction))
                    {
                        sqLiteCommand.Parameters.Add("@pay_id", DbType.Int64);
                        // For example, payId 12 with parentPayId 10 stores the bill under 10, and
                        // payId 12 with no parent stores it under 12.
                        sqLiteCommand.Parameters["@pay_id"].Value = (parentPayId == null) ? payId : (object)parentPayId;
                        sqLiteCommand.Parameters.Add("@cass_id", DbType.Int64);
                        sqLiteCommand.Parameters["@cass_id"].Value = openCassetteId;
                        sqLiteCommand.Parameters.Add("@denomination", DbType.Decimal);
                        sqLiteCommand.Parameters["@denomination"].Value = denomination;
                        sqLiteCommand.Parameters.Add("@bill_type_id", DbType.Int32);
                        sqLiteCommand.Parameters["@bill_type_id"].Value = (int)billType;
                        sqLiteCommand.Parameters.Add("@unsuccessful_tries", DbType.Int32);
                        sqLiteCommand.Parameters["@unsuccessful_tries"].Value = unsuccessfulTries;
                        sqLiteCommand.Parameters.Add("@fake", DbType.Boolean);
                        sqLiteCommand.Parameters["@fake"].Value = fake;
                        sqLiteCommand.Parameters.Add("@is_in_payout", DbType.Boolean);
                        sqLiteCommand.Parameters["@is_in_payout"].Value = storedInPayout;
                        sqLiteCommand.ExecuteNonQuery();

                        // The totals are overwritten, not added to, so the caller passes the new
                        // running amounts for the payment.
                        using (
                        var sqLiteCommandUP =
                            new SQLiteCommand(
                                "UPDATE PAYMENTS SET parent_pay_id = @parent_pay_id, cash_amount = @cash_amount, pay_amount = @pay_amount, comm_amount = @comm_amount WHERE (pay_id = @pay_id)",
                                Connection, transaction))
                        {
                            sqLiteCommandUP.Parameters.Add("@parent_pay_id", DbType.Int64);
                            // Traced: payId 5 with parentPayId 5 stores NULL, so a payment never
                            // points at itself; payId 5 with parentPayId 7 stores 7; payId 5 with
                            // no parent stores NULL.
                            sqLiteCommandUP.Parameters["@parent_pay_id"].Value = payId == (parentPayId ?? (long?)null) ? null : parentPayId;
                            sqLiteCommandUP.Parameters.Add("@cash_amount", DbType.Currency);
                            sqLiteCommandUP.Parameters["@cash_amount"].Value = cashAmount;
                            sqLiteCommandUP.Parameters.Add("@pay_amount", DbType.Currency);
                            sqLiteCommandUP.Parameters["@pay_amount"].Value = payAmount;
                            sqLiteCommandUP.Parameters.Add("@comm_amount", DbType.Currency);
                            sqLiteCommandUP.Parameters["@comm_amount"].Value = commAmount;
                            sqLiteCommandUP.Parameters.Add("@pay_id", DbType.Int64);
                            sqLiteCommandUP.Parameters["@pay_id"].Value = payId;

                            sqLiteCommandUP.ExecuteNonQuery();
                        }
                    }
                    }
                    catch
                    {
                        // Disposing an uncommitted transaction rolls back the bill insert and the
                        // payment update. The exception is then rethrown so that
                        // ExecuteWithExceptionHandler sees it.
                        if (ownsTransaction)
                        {
                            transaction.Dispose();
                        }
                        throw;
                    }

                    Logger.DebugFormat("Купюра в БД добавлена (payid={0}, denom={1}", payId, denomination);

                    // Either the caller's own transaction or the new one, still open, so that more
                    // work can be added before the commit.
                    return transaction;
                }
            });
        }

        /// <summary>
        /// Wraps the notification insert in ExecuteWithExceptionHandler without taking _locker
        /// here.
        /// </summary>
        public void CreatePaymentNotification(PaymentNotification notification)
        {
            ExecuteWithExceptionHandler(
                () => { UpdateQueryAddNotification(notification); });
        }

        /// <summary>
        /// Returns one unsent notification whose id is not in failedNotificationsId, or null when
        /// none is left. This lets a sender skip the ids that just failed and move on to others. A
        /// null array is treated as empty.
        /// </summary>
        public PaymentNotification NotificationToSend(string[] failedNotificationsId)
        {
            return ExecuteWithExceptionHandler(() =>
            {
                PaymentNotification notification = null;

                var failedIds = failedNotificationsId ?? new string[0];
                // Builds one placeholder per failed id; for example, two ids give
                // "@failed_id0,@failed_id1" inside the NOT IN list. The ids themselves are bound
                // as parameters below and never pasted into the SQL.
                var str = String.Join(",", failedIds.Select((id, index) => "@failed_id" + index));

                using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM PAYMENT_NOTIFICATION WHERE (time_sent IS NULL)" + " AND payment_notification_id NOT IN (" + str + ")", Connection))
                {
                    for (int index = 0; index < failedIds.Length; index++)
                    {
                        command.Parameters.Add("@failed_id" + index, DbType.String);
                        command.Parameters["@failed_id" + index].Value = failedIds[index];
                    }

                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            // Only the first row is read. With no ORDER BY, which unsent row comes
                            // first is up to SQLite.
                            reader.Read();

                            notification = new PaymentNotification
                            {
                                PayId = reader.SafeValue<long>("pay_id"),
                                NotifyBy = reader.SafeValue<NotificationType>("notification_type"),
                                ContentType = reader.SafeValue<NotificationContentType>("content_type"),
                                Recipient = reader.SafeValue<string>("recipient"),
                                BathchId = reader.SafeValue<long?>("batch_id")
                            };
                        }
                    }
                }

                return notification;
            });
        }

        /// <summary>
        /// Stamps time_sent on every notification row for this payment, using the current UTC time
        /// with fractional seconds. A row stamped this way is no longer returned by
        /// NotificationToSend, because that query keeps only rows where time_sent IS NULL.
        /// </summary>
        public void MarkPaymentNotificationAsSent(long payId)
        {
            ExecuteWithExceptionHandler(() =>
            {
                lock (_locker)
                {
                    using (SQLiteCommand command = new SQLiteCommand("UPDATE PAYMENT_NOTIFICATION SET time_sent = strftime('%Y-%m-%d %H:%M:%f', 'now') WHERE (pay_id = @pay_id)", Connection))
                    {
                        command.Parameters.Add("@pay_id", DbType.Int64);
                        command.Parameters["@pay_id"].Value = payId;

                        command.ExecuteNonQuery();
                    }
                }
            });
        }

        /// <summary>
        /// The count comes from GetCountByQuery with its stored query.
        /// </summary>
        public int NotSendPaymentNotificationCount
        {
            get
            {
                return GetCountByQuery(NotSendPaymentNotificationCountQuery);
            }
        }

        /// <summary>
        /// Loads the payments whose parent_pay_id equals parentPayId, newest time_closed first.
        /// When withMainPayment is true, the parent payment itself is added through the OR clause.
        /// The result is an empty list, not null, when nothing matches.
        /// </summary>
        public IList<Payment> GetChildPayments(long parentPayId, bool withMainPayment = false)
        {
            return ExecuteWithExceptionHandler(() =>
            {
                var payments = new List<Payment>();

                // The LEFT JOIN keeps payments that have no PaymentCheck parameter; for those rows
                // param_value is NULL, and it fills Receipt.
                using (var command = new SQLiteCommand(@"SELECT * FROM PAYMENTS p 
                                LEFT JOIN PAYMENTS_PARAMS pp ON (p.pay_id = pp.pay_id) AND (pp.param_name = 'PaymentCheck')
                                WHERE p.parent_pay_id = @parent_pay_id " + (withMainPayment ? "OR p.pay_id = @parent_pay_id" : string.Empty) + @"
                                ORDER BY p.time_closed DESC", Connection))
                {
                    command.Parameters.Add("@parent_pay_id", DbType.Int64);
                    command.Parameters["@parent_pay_id"].Value = parentPayId;

                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                payments.Add(new Payment
                                {
                                    PayID = reader.SafeValue<long>("pay_id"),
                                    ParentPayID = reader.SafeValue<long?>("parent_pay_id"),
                                    PayMethodID = reader.SafeValue<int>("pay_method_id"),
                                    ServiceID = reader.SafeValue<int>("serv_id"),
                                    Properties = reader.SafeValue<string>("properties"),
                                    CashAmount = reader.SafeValue<decimal>("cash_amount"),
                                    PayAmount = reader.SafeValue<decimal>("pay_amount"),
                                    CommAmount = reader.SafeValue<decimal>("comm_amount"),
                                    TimeOpened = reader.SafeValue<DateTime>("time_opened"),
                                    TimeClosed = reader.SafeValue<DateTime>("time_closed"),
                                    StatusCodeId = reader.SafeValue<int?>("status_code_id"),
                                    PayDesc = reader.SafeValue<string>("pay_desc"),
                                    NcpId = reader.SafeValue<int?>("ncp_id"),
                                    CommId = reader.SafeValue<int?>("comm_id"),
                                    PaymentSource = reader.SafeValue<PaymentSource>("source_type"),
                                    Receipt = reader.SafeValue<string>("param_value"),
                                    PaymentBatchDataId = reader.SafeValue<long?>("payment_batch_data_id"),
                                    PaymentBatchId = reader.SafeValue<long?>("payment_batch_id")
                                });
                            }
                        }
                    }
                    // The list is returned from inside the using block, after the reader has been
                    // disposed.
                    return payments;
                }
            });
        }
    }
}
