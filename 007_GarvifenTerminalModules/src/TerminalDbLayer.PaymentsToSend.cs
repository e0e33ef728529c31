/*
 * Reads and updates the terminal's SQLite tables for multimedia and outgoing payments, as one part
 * of the partial TerminalDbLayer class. The multimedia queries map services, buttons and file
 * paths to MULTIMEDIA rows, and one method sets a flag on services whose images match a given set
 * of ids. The payment side picks the next unsent cash or non-cash payment, skipping ids the caller
 * reports as failed. For a cash payment it then loads the bills, the cassette and all parameters,
 * and passes the finished payment to the certificate manager for signing. The cash and non-cash
 * selectors only build SQL text and hand it to a loader that reads the row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using log4net;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Certificates;
using Garvifen.BusinessObjects.Media;
using Garvifen.BusinessObjects.Payments;
using Interfaces;
using Interfaces.Certificates;
using Interfaces.ClientService;
using Interfaces.DB;
using Garvifen.Terminal.Modules.Helper;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer : IDBServerAddressManager,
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

        #region Properties

        /// <summary>
        /// Collects every multimedia item a service shows. Rows come first from SERVICE_PARAMS
        /// entries of page_param_type 3, whose number_value holds a MULTIMEDIA id. Then the
        /// universal image of the service's button is appended. An unknown service gives an empty
        /// list, not null.
        /// </summary>
        public List<IMultimedia> MultimediasForService(int servId)
        {
            // The lock covers both the SQL read and the ButtonInfoToShow call, so the whole list
            // is built under one hold of _locker.
            lock (_locker)
            {
                var result = new List<IMultimedia>();

                using (SQLiteCommand command = new SQLiteCommand(
                    @"SELECT m.multimedia_id,
                                                    m.multimedia_catalog, 
                                                    m.multimedia_name,
	                                                m.multimedia_md5
                                             FROM   SERVICE_PARAMS sp
                                             JOIN   MULTIMEDIA m on m.multimedia_id = sp.number_value
                                             WHERE  sp.page_param_type = 3
                                             and    sp.serv_id = @service_id",
                    Connection))
                {
                    command.Parameters.AddWithValue("@service_id", servId);
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        // With no matching rows the loop is skipped and the list stays empty, but
                        // the button image below can still be added.
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                Multimedia multi = new Multimedia
                                {
                                    MultimediaId = reader.SafeValue<int>("multimedia_id"),
                                    MultimediaCatalog = reader.SafeValue<string>("multimedia_catalog"),
                                    MultimediaName = reader.SafeValue<string>("multimedia_name"),
                                    MultimediaMd5 = reader.SafeValue<string>("multimedia_md5")
                                };
                                result.Add(multi);
                            }
                        }
                    }
                }

                // The button image is added without checking for duplicates, so an id already
                // returned by the parameter query shows up twice.
                var buttonInfoToShow = ButtonInfoToShow(servId);
                if (buttonInfoToShow == null) return result;
                if (buttonInfoToShow.UniversalImage != null)
                {
                    result.Add(buttonInfoToShow.UniversalImage);
                }
                return result;
            }
        }

        /// <summary>
        /// Sets integrity_data for every service, then clears it for each service that uses any of
        /// the given multimedia ids. Returns the number of services cleared, or 0 when an exception
        /// happens before the clearing update finishes.
        /// </summary>
        public int UpdateServicesIntegrityByMultimedias(IEnumerable<Multimedia> multimedias)
        {
            int rows = 0;
            SQLiteTransaction transaction = null;
            try
            {
                // The ids are joined with "," and placed into every {0} of the query below. For
                // ids 5 and 9, each IN list becomes (5,9).
                string commaSeparatedIds = multimedias.Select(o => o.MultimediaId).AggregatedStringWithSeparator(",");
                using (transaction = Connection.BeginTransaction())
                {
                    // A service is cleared either through a type-3 service parameter that points
                    // at one of the ids, or through its button when any of the button's four image
                    // columns holds one of the ids.
                    string query = string.Format(@"
                        update 	services 
                        set 	integrity_data = 0 
                        where 	services.[serv_id] in (
                        			select 	sp.[serv_id] 
                        			from 	service_params as sp 
                        			where 	sp.[page_param_type] = 3 
                        			and 	sp.[number_value] in ({0})
                        		)
                        or		services.[button_id] in (
                        			select 	sb.[button_id] 
                        			from 	SERVICES_BUTTONS as sb 
                        			where 	sb.logo_image in ({0}) 
                        			OR 		sb.normal_image in ({0})
                        			OR 		sb.hot_image in ({0})
                        			OR 		sb.univarsal_image in ({0})
                        		);", commaSeparatedIds);

                    // Setting every service to 1 first means that only services matching the
                    // current id set end up at 0. Marks left over from an earlier call do not
                    // survive.
                    using (SQLiteCommand command =
                        new SQLiteCommand(@"
                        update 	services 
                        set 	integrity_data = 1", Connection, transaction))
                    {
                        command.ExecuteNonQuery();
                    }
                    // Only this second update's count is returned, so rows counts cleared
                    // services, not all updated ones.
                    using (SQLiteCommand command =
                        new SQLiteCommand(query, Connection, transaction))
                    {
                        rows = command.ExecuteNonQuery();
                    }

                    // Both updates run in the same transaction and are committed here together.
                    transaction.CheckAndCommit(true);
                }
            }
            catch (Exception ex)
            {
                // The transaction is still null if the failure happened while building the id
                // string or opening the transaction, so the null check avoids a second exception
                // inside the handler.
                transaction?.CheckAndRollback(false);
                Logger.Error(ex.Message, ex);
            }
            return rows;
        }
        /// <summary>
        /// Looks up a MULTIMEDIA row by an on-disk path. The file name becomes multimedia_name. The
        /// directory, with the root combined from Multimedia.SystemDirectory and ProjectName passed
        /// to RemovePrefix, and with its backslashes turned into forward slashes, becomes
        /// multimedia_catalog. Returns null when nothing matches.
        /// </summary>
        public Multimedia GetMultimediaByPath(string path)
        {
            var name = System.IO.Path.GetFileName(path);
            // Replacing "\\" with "/" makes the catalog slash-separated, so the comparison is made
            // against a slash-separated catalog value.
            var catalog =
                System.IO.Path.GetDirectoryName(path)
                    .RemovePrefix(System.IO.Path.Combine(Multimedia.SystemDirectory, ProjectName)).Replace("\\", "/");
            const string command =
                "SELECT  m.[multimedia_id], m.[multimedia_type_id], m.[multimedia_catalog], m.[multimedia_md5], m.[multimedia_name]  FROM    MULTIMEDIA AS m WHERE   m.multimedia_catalog=@multimedia_catalog AND multimedia_name = @multimedia_name";
            using (var sqliteCommand = new SQLiteCommand(command, Connection))
            {
                sqliteCommand.Parameters.Add("@multimedia_catalog", DbType.String);
                sqliteCommand.Parameters["@multimedia_catalog"].Value = catalog;
                sqliteCommand.Parameters.Add("@multimedia_name", DbType.String);
                sqliteCommand.Parameters["@multimedia_name"].Value = name;
                using (var reader = sqliteCommand.ExecuteReader())
                {
                    // Only the first matching row is read. If several rows share the same catalog
                    // and name, the others are ignored.
                    if (!reader.HasRows)
                    {
                        return null;
                    }
                    reader.Read();
                    return new Multimedia
                    {
                        MultimediaId = reader.GetInt32(reader.GetOrdinal("multimedia_id")),
                        MultimediaTypeId = reader.GetDecimal(reader.GetOrdinal("multimedia_type_id")),
                        MultimediaCatalog = reader.SafeValue<string>("multimedia_catalog"),
                        MultimediaMd5 = reader.SafeValue<string>("multimedia_md5"),
                        MultimediaName = reader.SafeValue<string>("multimedia_name")
                    };
                }
            }
        }

        /// <summary>
        /// Counts the rows in MULTIMEDIA. Errors are logged and reported as 0, so a result of 0 can
        /// mean either an empty table or a failed query.
        /// </summary>
        public int MultimediasCount
        {
            get
            {
                const string query = "SELECT COUNT(*) as Count FROM[MULTIMEDIA]";
                try
                {
                    using (SQLiteCommand command = new SQLiteCommand(query, Connection))
                    {
                        // A null scalar is turned into 0 through the nullable conversion and ??.
                        return command.ExecuteScalar().SafeObjValue<int?>() ?? 0;
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message, e);
                    return 0;
                }
            }
        }

        /// <summary>
        /// Resolved lazily on first access and then cached in _ncpContext. If the resolved value is
        /// null, it is resolved again on the next access.
        /// </summary>
        protected INCPContext NcpContext
        {
            get { return _ncpContext ?? (_ncpContext = DependencyManager.Resolve<IClientServiceContext>().NCPContext); }
        }

        /// <summary>
        /// Same lazy pattern as NcpContext. GetCashPaymentToSend uses this manager to sign each
        /// payment it loads.
        /// </summary>
        protected ICertificateManager CertificateManager
        {
            get
            {
                return _certificateManager ??
                       (_certificateManager = DependencyManager.Resolve<ICertificateManager>());
            }
        }

        /// <summary>
        /// Lazily taken from the resolved SettingsManager and cached in _settings.
        /// </summary>
        protected SettingsConfig.Settings Settings
        {
            get { return _settings ?? (_settings = DependencyManager.Resolve<SettingsConfig.SettingsManager>().Settings); }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Returns the payment with the latest time_closed, or null when PAYMENTS is empty. The
        /// LEFT JOIN attaches only the PaymentCheck parameter, and its param_value becomes Receipt.
        /// A payment without that parameter is still returned.
        /// </summary>
        public Payment GetLastPayment()
        {
            return ExecuteWithExceptionHandler<Payment>(() =>
            {
                Payment result = null;
                using (SQLiteCommand command = new SQLiteCommand(@"SELECT * FROM PAYMENTS p
                                LEFT JOIN PAYMENTS_PARAMS pp ON (p.pay_id = pp.pay_id) AND (pp.param_name = 'PaymentCheck')
                                ORDER BY p.time_closed DESC
                                LIMIT 1", Connection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();
                        // Unlike GetPayment, this mapping also reads the two batch ids.
                        result = new Payment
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
                        };
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// Loads one payment by id together with its PaymentCheck parameter as Receipt. Returns
        /// null when the id is not found.
        /// </summary>
        public Payment GetPayment(long payId)
        {
            return ExecuteWithExceptionHandler<Payment>(() =>
            {
                Payment result = null;
                // payId is a long, so the formatted text can only be a number. The batch ids are
                // not mapped here and keep their default values.
                using (
                    SQLiteCommand command = new SQLiteCommand(
                        String.Format(@"SELECT * FROM PAYMENTS p
                                 LEFT JOIN PAYMENTS_PARAMS pp ON (p.pay_id = pp.pay_id) AND (pp.param_name = 'PaymentCheck')
                                 WHERE p.pay_id = {0}", payId), Connection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();
                        result = new Payment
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
                            Receipt = reader.SafeValue<string>("param_value")
                        };
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// Picks the oldest unsent cash payment. It must have no time_sent, must be closed, must
        /// have a time_closed no later than the current UTC time from datetime('now'), and its
        /// pay_method_id must belong to a method of pay_method_type_id 1. Ids in failedPaymentsId
        /// are excluded, so a sender that keeps the ids it failed on moves on to the next payment.
        /// </summary>
        public Payment CashPaymentToSend(string[] failedPaymentsId)
        {
            // Only entries that parse as integers reach the SQL. For example, {"12","abc","15"}
            // becomes "12,15".
            string failedPaymentsList = JoinNumericIds(failedPaymentsId);
            var queryString = "SELECT p.* FROM PAYMENTS AS p " +
                            "JOIN PAYMENT_METHOD_TYPES AS pmt " +
                            "     ON pmt.pay_method_type_id = 1 " +
                            "WHERE (p.time_sent IS NULL " +
                            "       AND p.time_closed IS NOT NULL" +
                            "       AND p.time_closed <= datetime('now') " +
                            "       AND p.pay_method_id = pmt.pay_method_id" +
                            "       AND p.pay_id not in (" + failedPaymentsList + ")) ";

            // Ordering by pay_id with LIMIT 1 sends the lowest pending id first.
            queryString = queryString + "ORDER BY p.pay_id ASC LIMIT 1 ";
            return GetCashPaymentToSend(queryString);
        }

        /// <summary>
        /// Loads one specific cash-type payment by id. It does not check time_sent, and it accepts
        /// a payment that is still open (time_closed NULL) as well as one closed up to now.
        /// </summary>
        public Payment CashPaymentToSend(long payId)
        {
            var queryString = "SELECT p.* FROM PAYMENTS AS p " +
                            "JOIN PAYMENT_METHOD_TYPES AS pmt " +
                            "     ON pmt.pay_method_type_id = 1 " +
                            string.Format("WHERE (p.pay_method_id = pmt.pay_method_id " +
                            $"      AND p.pay_id = ({payId}) ") +
                            "      AND (p.time_closed IS NULL OR p.time_closed <= datetime('now'))) ";
            queryString = queryString + "ORDER BY p.pay_id ASC LIMIT 1 ";
            return GetCashPaymentToSend(queryString);
        }

        /// <summary>
        /// Runs a payment query that returns at most one row, then fills in the payment's bills,
        /// its cassette and all of its parameters. After that it signs the payment and returns it,
        /// or returns null when the query finds no row.
        /// </summary>
        private Payment GetCashPaymentToSend(string queryString)
        {
            return ExecuteWithExceptionHandler<Payment>(() =>
            {
                Payment result = null;
                // The cassette id comes from the payment row's cass_id. When that is absent it is
                // taken from the bills below, and if neither has one it stays 0.
                long cassId = 0;
                using (SQLiteCommand command = new SQLiteCommand(queryString, Connection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();
                        result = new Payment
                        {
                            PayID = reader.SafeValue<long>("pay_id"),
                            ParentPayID = reader.SafeValue<long?>("parent_pay_id")
                        };

                        // A NULL cass_id becomes 0, and 0 means "not known yet", which lets the
                        // bill loop fill it in.
                        cassId = reader.SafeValue<long?>("cass_id") ?? 0;
                        result.PayMethodID = reader.SafeValue<int>("pay_method_id");
                        result.ServiceID = reader.SafeValue<int>("serv_id");
                        result.Properties = reader.SafeValue<string>("properties");
                        result.CashAmount =
                            reader.SafeValue<decimal>("cash_amount");
                        result.PayAmount =
                            reader.SafeValue<decimal>("pay_amount");
                        result.CommAmount =
                            reader.SafeValue<decimal>("comm_amount");
                        result.TimeOpened =
                            reader.SafeValue<DateTime>("time_opened");
                        result.TimeClosed =
                            reader.SafeValue<DateTime>("time_closed");
                        result.StatusCodeId =
                            reader.SafeValue<int?>("status_code_id");
                        result.PayDesc = reader.SafeValue<string>("pay_desc");
                        result.NcpId = reader.SafeValue<int?>("ncp_id");
                        result.CommId = reader.SafeValue<int?>("comm_id");
                        result.PaymentSource =
                            reader.SafeValue<PaymentSource>("source_type");

                        result.UtmTags = reader.SafeValue<string>("utm_tags");

                        result.PaymentBatchId = reader.SafeValue<long?>("payment_batch_id");
                        result.PaymentBatchDataId = reader.SafeValue<long?>("payment_batch_data_id");
                    }
                }

                // Each later step runs only when a payment row was found, so a missing payment
                // skips every follow-up query.
                if (result != null)
                {
                    // Reads every bill linked to the payment. Each row is a single note.
                    queryString = "SELECT cass_id,denomination,unsuccessful_tries,fake,"
                                  + "bill_type_id,is_in_payout FROM BILLS WHERE pay_id = @pay_id";
                    using (SQLiteCommand command = new SQLiteCommand(queryString, Connection))
                    {
                        command.Parameters.Add("@pay_id", DbType.Int64);
                        command.Parameters["@pay_id"].Value = result.PayID;
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    BillsInfo innerBill = new BillsInfo();															
                                    // Only while cassId is still 0 is the bill's cassette taken.
                                    // The first bill that yields a non-zero id decides it, and
                                    // later bills do not change it.
                                    if (cassId == 0)
                                    {
                                        cassId = reader.SafeValue<long>("cass_id");
                                    }

                                    innerBill.Denomination = reader.SafeValue<decimal>("denomination");															
                                    // Bills are not grouped by denomination. Three notes of 100
                                    // give three entries, each with BillsCount 1.
                                    innerBill.BillsCount = 1;															
                                    innerBill.UnsuccessfulTries =reader.SafeValue<int?>("unsuccessful_tries");															
                                    innerBill.Fake = reader.SafeValue<bool>("fake");															
                                    innerBill.BillTypeId = reader.SafeValue<int>("bill_type_id");															
                                    innerBill.IsInPayout = reader.SafeValue<bool>("is_in_payout");

                                    result.Bills.Add(innerBill);
                                }
                            }
                        }
                    }
                }

                // If no cassette row matches cassId, including the case where cassId is 0,
                // Cassette is left as it was.
                if (result != null)
                {
                    queryString = "SELECT * FROM CASSETTES WHERE (cass_id = @cass_id)";
                    using (SQLiteCommand command = new SQLiteCommand(queryString, Connection))
                    {
                        command.Parameters.Add("@cass_id", DbType.Int64);
                        command.Parameters["@cass_id"].Value = cassId;
                        using (SQLiteDataReader reader = command.ExecuteReader())
                            if (reader.HasRows)
                            {
                                reader.Read();
                                result.Cassette = new Cassette
                                {
                                    CassetteID =
                                        reader.SafeValue<long>("cass_id"),
                                    TimeInstalled =
                                        reader.SafeValue<DateTime>("time_installed"),
                                    TimeRemoved =
                                        reader.SafeValue<DateTime?>("time_removed"),
                                    Capacity =
                                        reader.SafeValue<int>("capacity"),
                                    RemovedBy =
                                        reader.SafeValue<int?>("removed_by")
                                };
                            }
                    }
                }

                if (result != null)
                {
                    // Unlike the single PaymentCheck join in GetPayment, this query loads every
                    // parameter of the payment into Params.
                    queryString = "SELECT * FROM PAYMENTS_PARAMS WHERE (pay_id = @pay_id)";
                    using (SQLiteCommand command = new SQLiteCommand(queryString, Connection))
                    {
                        command.Parameters.Add("@pay_id", DbType.Int64);
                        command.Parameters["@pay_id"].Value = result.PayID;
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // A NULL param_value is passed as null, while pay_id and
                                // param_name are read directly.
                                result.Params.Add(new PaymentParam(
                                    reader.GetInt64(reader.GetOrdinal("pay_id")),
                                    reader.GetString(reader.GetOrdinal("param_name")),
                                    reader.IsDBNull(reader.GetOrdinal("param_value")) ? null : reader.GetString(reader.GetOrdinal("param_value"))));
                            }
                        }
                    }
                }

                // Signing happens last, so SignPayment receives the payment with its bills,
                // cassette and parameters already attached.
                if (result != null)
                {
                    CertificateManager.SignPayment(result);
                }
                
               return result;
            });
        }

        /// <summary>
        /// Builds the query for one specific payment whose method type is not 1, with no check on
        /// time_sent or time_closed, and hands it to GetNcpToSend.
        /// </summary>
        public Payment NcpToSend(long payId)
        {
            var queryString = "SELECT p.* FROM PAYMENTS AS p " +
                            "JOIN PAYMENT_METHOD_TYPES AS pmt " +
                            "     ON pmt.pay_method_type_id != 1 " +
                            string.Format("WHERE (p.pay_method_id = pmt.pay_method_id " +
                            $"      AND p.pay_id = ({payId})) ") +
                            "ORDER BY p.pay_id ASC LIMIT 1";
            return GetNcpToSend(queryString);
        }

        /// <summary>
        /// Picks the oldest unsent, closed payment whose method type is not 1, excluding the failed
        /// ids. Unlike the cash selector, it does not compare time_closed with the current time.
        /// </summary>
        public Payment NcpToSend(string[] failedNcpsId)
        {
            string failedNcpsList = JoinNumericIds(failedNcpsId);
            var queryString = "SELECT p.* FROM PAYMENTS AS p " +
                              "JOIN PAYMENT_METHOD_TYPES AS pmt " +
                              "     ON pmt.pay_method_type_id != 1 " +
                              "WHERE (p.time_sent IS NULL " +
                              "       AND p.time_closed IS NOT NULL" +
                              "       AND p.pay_method_id = pmt.pay_method_id" +
                              "       AND p.pay_id not in (" + failedNcpsList + ")) " +
                              "ORDER BY p.pay_id ASC LIMIT 1";
            return GetNcpToSend(queryString);
        }

        /// <summary>
        /// Filters the given strings down to integers and joins them with commas for an SQL IN
        /// list. Parsing uses NumberStyles.Integer and the invariant culture, so surrounding
        /// whitespace and a leading sign are accepted. Each value is written back in canonical
        /// form, so "007" and " 42" become "7" and "42".
        /// </summary>
        private static string JoinNumericIds(IEnumerable<string> ids)
        {
            var values = new List<string>();
            foreach (var id in ids)
            {
                long value;
                // Entries that do not parse, including null and those out of long range, are
                // dropped without any error.
                if (long.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                {
                    values.Add(value.ToString(CultureInfo.InvariantCulture));
                }
            }
            // Returns an empty string when no entry parses.
            return String.Join(",", values);
        }
        #endregion
    }
}
