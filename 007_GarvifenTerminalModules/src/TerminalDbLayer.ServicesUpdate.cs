/*
 * Keeps the terminal's local SQLite copy of the service catalog in step with ServiceInfo objects
 * handed in: each service row with its group, provider, currency and commission rules. A bulk
 * overload clears the five catalog tables and rebuilds them from a list. A single-service overload
 * replaces one service and stamps it with a hash. A delete method removes one service together
 * with its parameters, dictionary entries, commissions and any multimedia no longer referenced
 * elsewhere. Other methods read the online_validation flag and read or write the per-service
 * integrity_data flag. Every method runs its work through ExecuteWithExceptionHandler, and all but
 * the NotValidServicesList getter hold _locker around the shared Connection. The multi-statement
 * writes each run inside one transaction committed through CheckAndCommit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Interfaces.DB;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Service;
using System.Data.SQLite;
using Garvifen.Terminal.Modules.Helper;
using log4net;

namespace Garvifen.Terminal.Modules
{
	
	internal partial class TerminalDbLayer : IDBServerAddressManager, IDBAuthorizeManager, IDbAdManager, IDBBillsManager,
		IDBButtonsManager,
		IDBCashSnapshotManager, IDBServiceCardManager, IDBCassetteManager, IDBCertificates,
		IDBKioskDeviceManager, IDBDetailsManager, IDBEventManager, IExecuteQuery, IDBKioskData, IDBKioskLockManager,
		IDBLanguageManager, IDBPaymentMethodManager, IDBLogsManager, IDBMultimediaManager, IDBPaymentContext, IDBPaymentManager,
		IDBAdvertisementManager, IDBDispenserManager, IDBPayoutManager, IDBRequestCacheManager, IRestoreDatabasePassword,
		IDBServiceManager, IDBStatisticManager, IDBSurveyManager, IDBTerminalEvaluations, IDBToDos,
		IDBTrafficManager, IDBUiResourcesManager, IDBUserManager, ITerminalDbLayer, IDBManager, Interfaces.IInitializable,
		IDBTerminalDataProvider, IDBKioskEventManager, IDBSettingsConfig
	{
		/// <summary>
		/// Rebuilds the whole catalog from info. All rows of SERVICES, COMMISSIONS_EX, CURRENCIES,
		/// PROVIDERS and SERVICE_GROUPS are deleted, then each entry writes its service, group,
		/// provider, currency and commissions. A null list leaves the tables untouched. An empty
		/// list clears all five tables and commits, leaving no services at all.
		/// </summary>
		public void UpdateServicesInfo(List<ServiceInfo> info)
		{
		    // ExecuteWithExceptionHandler wraps the whole body, lock and transaction included. An
		    // exception from any statement below leaves the using blocks first, so the commands
		    // and the transaction are disposed before it reaches the handler.
		    ExecuteWithExceptionHandler(() =>
		    {
		        // Holding _locker for the whole rebuild keeps the other locked methods here from
		        // using the shared Connection while the tables are half rebuilt.
		        lock (_locker)
		        {
		            // The null check sits inside the lock but before BeginTransaction, so a null
		            // list opens no transaction and deletes nothing.
		            if (info == null) return;

		            // All deletes and inserts share this transaction. If any statement throws
		            // before CheckAndCommit, the uncommitted transaction is disposed at the end of
		            // the using block and rolled back, so the old catalog survives instead of
		            // being left empty or partly filled.
		            using (var transaction = Connection.BeginTransaction())
		            {
		                // Clearing every catalog table first is what makes this a full replace. A
		                // service, group, provider, currency or commission absent from the new
		                // list does not survive, because the REPLACE statements below only add or
		                // overwrite rows.
		                using (var command = new SQLiteCommand("DELETE FROM SERVICES ", Connection, transaction))
		                {
		                    // The row count is ignored, so a table that is already empty is not an
		                    // error.
		                    command.ExecuteNonQuery();
		                }
		                using (var command = new SQLiteCommand("DELETE FROM COMMISSIONS_EX", Connection, transaction))
		                {
		                    command.ExecuteNonQuery();
		                }
		                using (var command = new SQLiteCommand("DELETE FROM CURRENCIES", Connection, transaction))
		                {
		                    command.ExecuteNonQuery();
		                }
		                using (var command = new SQLiteCommand("DELETE FROM PROVIDERS", Connection, transaction))
		                {
		                    command.ExecuteNonQuery();
		                }
		                using (var command = new SQLiteCommand("DELETE FROM SERVICE_GROUPS", Connection, transaction))
		                {
		                    command.ExecuteNonQuery();
		                }

		                // Each entry writes its service row, then the group, provider and currency
		                // that the service points at. When entries share a group, provider or
		                // currency ID, the same row is rewritten each time, so the values from the
		                // last such entry are the ones kept. Two entries with the same serv_id
		                // likewise leave only the last one's service row.
		                foreach (var inf in info)
		                {
		                    // REPLACE INTO removes any row that conflicts on a unique key and then
		                    // inserts the new one. The column list names neither service_hash nor
		                    // integrity_data, so rows written here get those columns' defaults,
		                    // and that default is what NotValidServicesList later sees for
		                    // integrity_data.
		                    using (
		                        var command =
		                            new SQLiteCommand(
		                                "REPLACE INTO SERVICES (serv_id, currency_id, group_id, prov_id, serv_name, serv_descr, pay_min, pay_max, online_validation, first_bill, activated, group_priority, main_priority, new_priority, position, button_id, pay_max_verified, verification_allowed, need_phone_confirmation, max_non_identified_sum, allow_duplicates_payments, validation_timeout, service_category_id, nfc_priority, is_payout_service, is_chewed, is_excluded_from_cart) VALUES (@serv_id, @currency_id, @group_id, @prov_id, @serv_name, @serv_descr, @pay_min, @pay_max, @online_validation, @first_bill, @activated, @group_priority, @main_priority, @new_priority, @position, @button_id, @pay_max_verified, @verification_allowed, @need_phone_confirmation, @max_non_identified_sum, @allow_duplicates_payments, @validation_timeout, @service_category_id, @nfc_priority, @is_payout_service, @is_chewed, @is_excluded_from_cart)", Connection,
		                                    transaction))
		                    {
		                        // Parameters are matched by name, so the order of the Add calls
		                        // need not follow the column order in the SQL. For example,
		                        // service_category_id is added last but sits before nfc_priority
		                        // in the statement.
		                        command.Parameters.Add("@serv_id", DbType.Int32);
		                        command.Parameters["@serv_id"].Value = inf.Service.ServiceID;

		                        command.Parameters.Add("@currency_id", DbType.Int32);
		                        // Currency, ServicesGroup and Provider are dereferenced without a
		                        // null check, so each service must arrive with all three set. A
		                        // missing one throws, and the whole rebuild is rolled back with
		                        // the transaction.
		                        command.Parameters["@currency_id"].Value = inf.Service.Currency.CurrencyID;

		                        command.Parameters.Add("@group_id", DbType.Int32);
		                        command.Parameters["@group_id"].Value = inf.Service.ServicesGroup.GroupID;

		                        command.Parameters.Add("@prov_id", DbType.Int32);
		                        command.Parameters["@prov_id"].Value = inf.Service.Provider.ProviderID;

		                        command.Parameters.Add("@serv_name", DbType.String);
		                        command.Parameters["@serv_name"].Value = inf.Service.ServiceName;

		                        command.Parameters.Add("@serv_descr", DbType.String);
		                        // An empty description is stored as NULL, the same as a missing
		                        // one, so this method never writes an empty string into
		                        // serv_descr.
		                        command.Parameters["@serv_descr"].Value = !string.IsNullOrEmpty(inf.Service.ServiceDescription)
		                            ? inf.Service.ServiceDescription
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@pay_min", DbType.Decimal);
		                        // Every nullable value follows this pattern: HasValue writes the
		                        // value, otherwise DBNull.Value is written. The cast to object is
		                        // needed because the two branches of the conditional have
		                        // different types, decimal and DBNull. For example, PayMin = null
		                        // stores NULL and PayMin = 10.5 stores 10.5.
		                        command.Parameters["@pay_min"].Value = inf.Service.PayMin.HasValue
		                            ? inf.Service.PayMin.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@pay_max", DbType.Decimal);
		                        command.Parameters["@pay_max"].Value = inf.Service.PayMax.HasValue
		                            ? inf.Service.PayMax.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@online_validation", DbType.Boolean);
		                        // Plain booleans such as OnlineValidation are written as they are,
		                        // with no NULL case. IsOnlineValidated reads this column back.
		                        command.Parameters["@online_validation"].Value = inf.Service.OnlineValidation;

		                        command.Parameters.Add("@first_bill", DbType.Int32);
		                        command.Parameters["@first_bill"].Value = inf.Service.FirstBill.HasValue
		                            ? inf.Service.FirstBill.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@activated", DbType.Boolean);
		                        // Activated is stored as given, so inactive services are kept in
		                        // the table rather than skipped.
		                        command.Parameters["@activated"].Value = inf.Service.Activated;

		                        command.Parameters.Add("@group_priority", DbType.Int32);
		                        command.Parameters["@group_priority"].Value = inf.Service.GroupPriority.HasValue
		                            ? inf.Service.GroupPriority.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@main_priority", DbType.Int32);
		                        command.Parameters["@main_priority"].Value = inf.Service.MainPriority.HasValue
		                            ? inf.Service.MainPriority.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@new_priority", DbType.Int32);
		                        command.Parameters["@new_priority"].Value = inf.Service.NewPriority.HasValue
		                            ? inf.Service.NewPriority.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@position", DbType.Int32);
		                        command.Parameters["@position"].Value = inf.Service.Position.HasValue
		                            ? inf.Service.Position.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@button_id", DbType.Int32);
		                        // ParentButtonId goes into the button_id column.
		                        command.Parameters["@button_id"].Value = inf.Service.ParentButtonId.HasValue
		                            ? inf.Service.ParentButtonId.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@pay_max_verified", DbType.Decimal);
		                        command.Parameters["@pay_max_verified"].Value = inf.Service.PayMaxVerified.HasValue
		                            ? inf.Service.PayMaxVerified.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@verification_allowed", DbType.Boolean);
		                        command.Parameters["@verification_allowed"].Value = inf.Service.VerificationAllowed;

		                        command.Parameters.Add("@need_phone_confirmation", DbType.Boolean);
		                        command.Parameters["@need_phone_confirmation"].Value = inf.Service.NeedPhoneConfirmation;

		                        command.Parameters.Add("@max_non_identified_sum", DbType.Decimal);
		                        command.Parameters["@max_non_identified_sum"].Value =
		                            inf.Service.MaxNonIdentifiedSum.HasValue
		                                ? inf.Service.MaxNonIdentifiedSum.Value
		                                : (object) DBNull.Value;

		                        command.Parameters.Add("@allow_duplicates_payments", DbType.Boolean);
		                        // AllowDuplicatesPayments is a nullable boolean, so unlike the
		                        // plain flags it can be stored as NULL.
		                        command.Parameters["@allow_duplicates_payments"].Value =
		                            inf.Service.AllowDuplicatesPayments.HasValue
		                                ? inf.Service.AllowDuplicatesPayments.Value
		                                : (object) DBNull.Value;

		                        command.Parameters.Add("@validation_timeout", DbType.Int32);
		                        command.Parameters["@validation_timeout"].Value =
		                            inf.Service.ValidationTimeout.HasValue
		                                ? inf.Service.ValidationTimeout.Value
		                                : (object) DBNull.Value;

		                        command.Parameters.Add("@nfc_priority", DbType.Int32);
		                        command.Parameters["@nfc_priority"].Value = inf.Service.NfcPriority.HasValue
		                            ? inf.Service.NfcPriority.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@is_payout_service", DbType.Boolean);
		                        command.Parameters["@is_payout_service"].Value = inf.Service.IsPayoutService;

		                        command.Parameters.Add("@is_chewed", DbType.Boolean);
		                        command.Parameters["@is_chewed"].Value = inf.Service.IsChewed;

		                        command.Parameters.Add("@is_excluded_from_cart", DbType.Boolean);
		                        command.Parameters["@is_excluded_from_cart"].Value = inf.Service.IsExcludedFromCart;
		                        command.Parameters.Add("@service_category_id", DbType.Int32);
		                        // The null-conditional yields a null int? when ServiceCategory is
		                        // null. Casting to object turns that into a null reference, and ??
		                        // replaces it with DBNull.Value. A category whose
		                        // ServiceCategoryId is 7 stores 7.
		                        command.Parameters["@service_category_id"].Value = (object)inf.Service.ServiceCategory?.ServiceCategoryId ?? DBNull.Value;


		                        command.ExecuteNonQuery();
		                    }

		                    // The group row is written for every service, even when an earlier
		                    // entry already wrote the same group. REPLACE lets the repeat
		                    // overwrite the existing row with that key instead of failing.
		                    using (
		                        var command =
		                            new SQLiteCommand(
		                                "REPLACE INTO SERVICE_GROUPS (group_id, group_name, group_descr, details_for_checking_duplicates) VALUES (@group_id, @group_name, @group_descr, @details_for_checking_duplicates)", Connection,
		                                    transaction))
		                    {
		                        command.Parameters.Add("@group_id", DbType.Int32);
		                        command.Parameters["@group_id"].Value = inf.Service.ServicesGroup.GroupID;

		                        command.Parameters.Add("@group_name", DbType.String);
		                        command.Parameters["@group_name"].Value = inf.Service.ServicesGroup.GroupName;

		                        command.Parameters.Add("@group_descr", DbType.String);
		                        command.Parameters["@group_descr"].Value = !string.IsNullOrEmpty(
		                            inf.Service.ServicesGroup.GroupDescription)
		                            ? inf.Service.ServicesGroup.GroupDescription
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@details_for_checking_duplicates", DbType.String);
		                        // An empty DetailsForCheckingDuplicates is stored as NULL, like
		                        // the descriptions.
		                        command.Parameters["@details_for_checking_duplicates"].Value = !string.IsNullOrEmpty(
		                            inf.Service.ServicesGroup.DetailsForCheckingDuplicates)
		                            ? inf.Service.ServicesGroup.DetailsForCheckingDuplicates
		                            : (object) DBNull.Value;

		                        command.ExecuteNonQuery();
		                    }

		                    // The provider row is upserted per service in the same way as the
		                    // group, so the last entry carrying a given prov_id decides its name
		                    // and description.
		                    using (
		                        var command =
		                            new SQLiteCommand(
		                                "REPLACE INTO PROVIDERS (prov_id, prov_name, prov_descr) VALUES (@prov_id, @prov_name, @prov_descr)", Connection,
		                                    transaction))
		                    {
		                        command.Parameters.Add("@prov_id", DbType.Int32);
		                        command.Parameters["@prov_id"].Value = inf.Service.Provider.ProviderID;

		                        command.Parameters.Add("@prov_name", DbType.String);
		                        command.Parameters["@prov_name"].Value = inf.Service.Provider.ProviderName;

		                        command.Parameters.Add("@prov_descr", DbType.String);
		                        command.Parameters["@prov_descr"].Value = !string.IsNullOrEmpty(
		                            inf.Service.Provider.ProviderDescription)
		                            ? inf.Service.Provider.ProviderDescription
		                            : (object) DBNull.Value;

		                        command.ExecuteNonQuery();
		                    }

		                    // Both currency names fall back to NULL when empty. ServiceName,
		                    // GroupName and ProviderName, by contrast, are stored exactly as
		                    // given.
		                    using (
		                        var command =
		                            new SQLiteCommand(
		                                "REPLACE INTO CURRENCIES (currency_id, currency_name, currency_short_name) VALUES (@currency_id, @currency_name, @currency_short_name)", Connection,
		                                    transaction))
		                    {
		                        command.Parameters.Add("@currency_id", DbType.Int32);
		                        command.Parameters["@currency_id"].Value = inf.Service.Currency.CurrencyID;

		                        command.Parameters.Add("@currency_name", DbType.String);
		                        command.Parameters["@currency_name"].Value = !string.IsNullOrEmpty(inf.Service.Currency.CurrencyName)
		                            ? inf.Service.Currency.CurrencyName
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@currency_short_name", DbType.String);
		                        command.Parameters["@currency_short_name"].Value = !string.IsNullOrEmpty(
		                            inf.Service.Currency.CurrencyShortName)
		                            ? inf.Service.Currency.CurrencyShortName
		                            : (object) DBNull.Value;

		                        command.ExecuteNonQuery();
		                    }

		                    // Each commission row takes its serv_id from comm.ServiceID, not from
		                    // the enclosing service, so every row is filed under whatever ID the
		                    // commission itself carries. PayCommissions is enumerated without a
		                    // null check, so each entry needs a list. An empty list writes no
		                    // commission rows for that service.
		                    foreach (var comm in inf.PayCommissions)
		                    {
		                        using (
		                            var command =
		                                new SQLiteCommand(
		                                    "REPLACE INTO COMMISSIONS_EX (serv_id, date_from, date_to, time_from, time_to, amount_from, amount_to, comm_rate, comm_sum, comm_min, comm_max, round_left, round_right, round_grain, pay_method_id) VALUES (@serv_id, @date_from, @date_to, @time_from, @time_to, @amount_from, @amount_to, @comm_rate, @comm_sum, @comm_min, @comm_max, @round_left, @round_right, @round_grain, @pay_method_id)", Connection, transaction))
		                        {
		                            command.Parameters.Add("@serv_id", DbType.Int32);
		                            command.Parameters["@serv_id"].Value = comm.ServiceID;

		                            command.Parameters.Add("@date_from", DbType.DateTime);
		                            // Date and time bounds, amount range, rate, fixed sum, limits
		                            // and rounding settings are each optional, and a missing one
		                            // is stored as NULL.
		                            command.Parameters["@date_from"].Value = comm.DateFrom.HasValue
		                                ? comm.DateFrom.Value
		                                : (object) DBNull.Value;

		                            command.Parameters.Add("@date_to", DbType.DateTime);
		                            command.Parameters["@date_to"].Value = comm.DateTo.HasValue
		                                ? comm.DateTo.Value
		                                : (object) DBNull.Value;

		                            // TimeFrom and TimeTo are bound as DbType.Time, unlike the
		                            // date bounds, which use DbType.DateTime.
		                            command.Parameters.Add("@time_from", DbType.Time);
		                            command.Parameters["@time_from"].Value = comm.TimeFrom.HasValue
		                                ? comm.TimeFrom.Value
		                                : (object) DBNull.Value;

		                            command.Parameters.Add("@time_to", DbType.Time);
		                            command.Parameters["@time_to"].Value = comm.TimeTo.HasValue
		                                ? comm.TimeTo.Value
		                                : (object) DBNull.Value;

		                            command.Parameters.Add("@amount_from", DbType.Decimal);
		                            command.Parameters["@amount_from"].Value = comm.AmountFrom.HasValue
		                                ? comm.AmountFrom.Value
		                                : (object) DBNull.Value;

		                            command.Parameters.Add("@amount_to", DbType.Decimal);
		                            command.Parameters["@amount_to"].Value = comm.AmountTo.HasValue
		                                ? comm.AmountTo.Value
		                                : (object) DBNull.Value;

		                            command.Parameters.Add("@comm_rate", DbType.Decimal);
		                            command.Parameters["@comm_rate"].Value = comm.CommissionRate.HasValue
		                                ? comm.CommissionRate.Value
		                                : (object) DBNull.Value;

		                            command.Parameters.Add("@comm_sum", DbType.Decimal);
		                            command.Parameters["@comm_sum"].Value = comm.CommissionSum.HasValue
		                                ? comm.CommissionSum.Value
		                                : (object) DBNull.Value;

		                            command.Parameters.Add("@comm_min", DbType.Decimal);
		                            command.Parameters["@comm_min"].Value = comm.CommissionMin.HasValue
		                                ? comm.CommissionMin.Value
		                                : (object) DBNull.Value;

		                            command.Parameters.Add("@comm_max", DbType.Decimal);
		                            command.Parameters["@comm_max"].Value = comm.CommissionMax.HasValue
		                                ? comm.CommissionMax.Value
		                                : (object) DBNull.Value;

		                            command.Parameters.Add("@round_left", DbType.Boolean);
		                            command.Parameters["@round_left"].Value = comm.RoundLeft.HasValue
		                                ? comm.RoundLeft.Value
		                                : (object) DBNull.Value;

		                            command.Parameters.Add("@round_right", DbType.Boolean);
		                            command.Parameters["@round_right"].Value = comm.RoundRight.HasValue
		                                ? comm.RoundRight.Value
		                                : (object) DBNull.Value;

		                            command.Parameters.Add("@round_grain", DbType.Decimal);
		                            command.Parameters["@round_grain"].Value = comm.RoundGrain.HasValue
		                                ? comm.RoundGrain.Value
		                                : (object) DBNull.Value;

		                            // AddWithValue infers the parameter type from the value of
		                            // PaymentMethod, whereas every other parameter here declares
		                            // its DbType explicitly.
		                            command.Parameters.AddWithValue("@pay_method_id", comm.PaymentMethod);

		                            command.ExecuteNonQuery();
		                        }
		                    }
		                }

		                // The commit happens once, after every entry has been written, so other
		                // connections see either the old catalog or the complete new one.
		                transaction.CheckAndCommit();
		            }
		        }
		    });
		}

		/// <summary>
		/// Replaces a single service without touching the rest of the catalog. Its SERVICES row and
		/// all COMMISSIONS_EX rows with its serv_id are deleted, then the service is written again
		/// with serviceHash, and its group, provider and currency are upserted. Other services stay
		/// in place, and so do groups, providers or currencies that nothing uses any more.
		/// serviceInfo is used without a null check.
		/// </summary>
		public void UpdateServicesInfo(ServiceInfo serviceInfo, string serviceHash)
		{
		    ExecuteWithExceptionHandler(() =>
		    {
		        // The same lock and single transaction as the bulk overload apply: a failure part
		        // way through leaves the previous version of the service intact.
		        lock (_locker)
		        {
		            using (var transaction = Connection.BeginTransaction())
		            {
		                using (var command = new SQLiteCommand("DELETE FROM SERVICES WHERE serv_id = @serv_id", Connection, transaction))
		                {
		                    command.Parameters.AddWithValue("@serv_id", serviceInfo.Service.ServiceID);
		                    command.ExecuteNonQuery();
		                }
		                
		                // Deleting this service's commissions before inserting is what drops
		                // commission rules that are absent from the new PayCommissions. REPLACE
		                // alone would leave them behind.
		                using (var command = new SQLiteCommand("DELETE FROM COMMISSIONS_EX WHERE serv_id = @serv_id", Connection, transaction))
		                {
		                    command.Parameters.AddWithValue("@serv_id", serviceInfo.Service.ServiceID);
		                    command.ExecuteNonQuery();
		                }

		                // This is the same statement as in the bulk overload, plus the
		                // service_hash column. integrity_data is still not listed, so rewriting a
		                // service resets its integrity flag to the column default.
		                using (
		                    var command =
		                        new SQLiteCommand(
		                            "REPLACE INTO SERVICES (serv_id, currency_id, group_id, prov_id, serv_name, serv_descr, pay_min, pay_max, online_validation, first_bill, activated, group_priority, main_priority, new_priority, position, button_id, pay_max_verified, verification_allowed, need_phone_confirmation, max_non_identified_sum, allow_duplicates_payments, validation_timeout, service_category_id, nfc_priority, is_payout_service, is_chewed, is_excluded_from_cart, service_hash) VALUES (@serv_id, @currency_id, @group_id, @prov_id, @serv_name, @serv_descr, @pay_min, @pay_max, @online_validation, @first_bill, @activated, @group_priority, @main_priority, @new_priority, @position, @button_id, @pay_max_verified, @verification_allowed, @need_phone_confirmation, @max_non_identified_sum, @allow_duplicates_payments, @validation_timeout, @service_category_id, @nfc_priority, @is_payout_service, @is_chewed, @is_excluded_from_cart, @hash)", Connection,
		                                transaction))
		                {
		                    command.Parameters.Add("@serv_id", DbType.Int32);
		                    command.Parameters["@serv_id"].Value = serviceInfo.Service.ServiceID;

		                    command.Parameters.Add("@currency_id", DbType.Int32);
		                    command.Parameters["@currency_id"].Value = serviceInfo.Service.Currency.CurrencyID;

		                    command.Parameters.Add("@group_id", DbType.Int32);
		                    command.Parameters["@group_id"].Value = serviceInfo.Service.ServicesGroup.GroupID;

		                    command.Parameters.Add("@prov_id", DbType.Int32);
		                    command.Parameters["@prov_id"].Value = serviceInfo.Service.Provider.ProviderID;

		                    command.Parameters.Add("@serv_name", DbType.String);
		                    command.Parameters["@serv_name"].Value = serviceInfo.Service.ServiceName;

		                    command.Parameters.Add("@serv_descr", DbType.String);
		                    command.Parameters["@serv_descr"].Value = !string.IsNullOrEmpty(serviceInfo.Service.ServiceDescription)
		                        ? serviceInfo.Service.ServiceDescription
		                        : (object) DBNull.Value;

		                    command.Parameters.Add("@pay_min", DbType.Decimal);
		                    command.Parameters["@pay_min"].Value = serviceInfo.Service.PayMin.HasValue
		                        ? serviceInfo.Service.PayMin.Value
		                        : (object) DBNull.Value;

		                    command.Parameters.Add("@pay_max", DbType.Decimal);
		                    command.Parameters["@pay_max"].Value = serviceInfo.Service.PayMax.HasValue
		                        ? serviceInfo.Service.PayMax.Value
		                        : (object) DBNull.Value;

		                    command.Parameters.Add("@online_validation", DbType.Boolean);
		                    command.Parameters["@online_validation"].Value = serviceInfo.Service.OnlineValidation;

		                    command.Parameters.Add("@first_bill", DbType.Int32);
		                    command.Parameters["@first_bill"].Value = serviceInfo.Service.FirstBill.HasValue
		                        ? serviceInfo.Service.FirstBill.Value
		                        : (object) DBNull.Value;

		                    command.Parameters.Add("@activated", DbType.Boolean);
		                    command.Parameters["@activated"].Value = serviceInfo.Service.Activated;

		                    command.Parameters.Add("@group_priority", DbType.Int32);
		                    command.Parameters["@group_priority"].Value = serviceInfo.Service.GroupPriority.HasValue
		                        ? serviceInfo.Service.GroupPriority.Value
		                        : (object) DBNull.Value;

		                    command.Parameters.Add("@main_priority", DbType.Int32);
		                    command.Parameters["@main_priority"].Value = serviceInfo.Service.MainPriority.HasValue
		                        ? serviceInfo.Service.MainPriority.Value
		                        : (object) DBNull.Value;

		                    command.Parameters.Add("@new_priority", DbType.Int32);
		                    command.Parameters["@new_priority"].Value = serviceInfo.Service.NewPriority.HasValue
		                        ? serviceInfo.Service.NewPriority.Value
		                        : (object) DBNull.Value;

		                    command.Parameters.Add("@position", DbType.Int32);
		                    command.Parameters["@position"].Value = serviceInfo.Service.Position.HasValue
		                        ? serviceInfo.Service.Position.Value
		                        : (object) DBNull.Value;

		                    command.Parameters.Add("@button_id", DbType.Int32);
		                    command.Parameters["@button_id"].Value = serviceInfo.Service.ParentButtonId.HasValue
		                        ? serviceInfo.Service.ParentButtonId.Value
		                        : (object) DBNull.Value;

		                    command.Parameters.Add("@pay_max_verified", DbType.Decimal);
		                    command.Parameters["@pay_max_verified"].Value = serviceInfo.Service.PayMaxVerified.HasValue
		                        ? serviceInfo.Service.PayMaxVerified.Value
		                        : (object) DBNull.Value;

		                    command.Parameters.Add("@verification_allowed", DbType.Boolean);
		                    command.Parameters["@verification_allowed"].Value = serviceInfo.Service.VerificationAllowed;

		                    command.Parameters.Add("@need_phone_confirmation", DbType.Boolean);
		                    command.Parameters["@need_phone_confirmation"].Value = serviceInfo.Service.NeedPhoneConfirmation;

		                    command.Parameters.Add("@max_non_identified_sum", DbType.Decimal);
		                    command.Parameters["@max_non_identified_sum"].Value =
		                        serviceInfo.Service.MaxNonIdentifiedSum.HasValue
		                            ? serviceInfo.Service.MaxNonIdentifiedSum.Value
		                            : (object) DBNull.Value;

		                    command.Parameters.Add("@allow_duplicates_payments", DbType.Boolean);
		                    command.Parameters["@allow_duplicates_payments"].Value =
		                        serviceInfo.Service.AllowDuplicatesPayments.HasValue
		                            ? serviceInfo.Service.AllowDuplicatesPayments.Value
		                            : (object) DBNull.Value;

		                    command.Parameters.Add("@validation_timeout", DbType.Int32);
		                    command.Parameters["@validation_timeout"].Value =
		                        serviceInfo.Service.ValidationTimeout.HasValue
		                            ? serviceInfo.Service.ValidationTimeout.Value
		                            : (object) DBNull.Value;

		                    command.Parameters.Add("@nfc_priority", DbType.Int32);
		                    command.Parameters["@nfc_priority"].Value = serviceInfo.Service.NfcPriority.HasValue
		                        ? serviceInfo.Service.NfcPriority.Value
		                        : (object) DBNull.Value;

		                    command.Parameters.Add("@is_payout_service", DbType.Boolean);
		                    command.Parameters["@is_payout_service"].Value = serviceInfo.Service.IsPayoutService;

		                    command.Parameters.Add("@is_chewed", DbType.Boolean);
		                    command.Parameters["@is_chewed"].Value = serviceInfo.Service.IsChewed;

		                    command.Parameters.Add("@is_excluded_from_cart", DbType.Boolean);
		                    command.Parameters["@is_excluded_from_cart"].Value = serviceInfo.Service.IsExcludedFromCart;
		                    command.Parameters.Add("@service_category_id", DbType.Int32);
		                    command.Parameters["@service_category_id"].Value = (object)serviceInfo.Service.ServiceCategory?.ServiceCategoryId ?? DBNull.Value;
		                    
		                    command.Parameters.Add("@hash", DbType.String);
		                    // serviceHash is stored as given, without the empty-to-NULL conversion
		                    // applied to the descriptions.
		                    command.Parameters["@hash"].Value = serviceHash;

		                    command.ExecuteNonQuery();
		                }

		                // Group, provider and currency are overwritten with this service's copies.
		                // A change here therefore affects every other service that shares the same
		                // ID.
		                using (
		                    var command =
		                        new SQLiteCommand(
		                            "REPLACE INTO SERVICE_GROUPS (group_id, group_name, group_descr, details_for_checking_duplicates) VALUES (@group_id, @group_name, @group_descr, @details_for_checking_duplicates)", Connection,
		                                transaction))
		                {
		                    command.Parameters.Add("@group_id", DbType.Int32);
		                    command.Parameters["@group_id"].Value = serviceInfo.Service.ServicesGroup.GroupID;

		                    command.Parameters.Add("@group_name", DbType.String);
		                    command.Parameters["@group_name"].Value = serviceInfo.Service.ServicesGroup.GroupName;

		                    command.Parameters.Add("@group_descr", DbType.String);
		                    command.Parameters["@group_descr"].Value = !string.IsNullOrEmpty(
		                        serviceInfo.Service.ServicesGroup.GroupDescription)
		                        ? serviceInfo.Service.ServicesGroup.GroupDescription
		                        : (object) DBNull.Value;

		                    command.Parameters.Add("@details_for_checking_duplicates", DbType.String);
		                    command.Parameters["@details_for_checking_duplicates"].Value = !string.IsNullOrEmpty(
		                        serviceInfo.Service.ServicesGroup.DetailsForCheckingDuplicates)
		                        ? serviceInfo.Service.ServicesGroup.DetailsForCheckingDuplicates
		                        : (object) DBNull.Value;

		                    command.ExecuteNonQuery();
		                }

		                using (
		                    var command =
		                        new SQLiteCommand(
		                            "REPLACE INTO PROVIDERS (prov_id, prov_name, prov_descr) VALUES (@prov_id, @prov_name, @prov_descr)",
		                            Connection, transaction))
		                {
		                    command.Parameters.Add("@prov_id", DbType.Int32);
		                    command.Parameters["@prov_id"].Value = serviceInfo.Service.Provider.ProviderID;

		                    command.Parameters.Add("@prov_name", DbType.String);
		                    command.Parameters["@prov_name"].Value = serviceInfo.Service.Provider.ProviderName;

		                    command.Parameters.Add("@prov_descr", DbType.String);
		                    command.Parameters["@prov_descr"].Value = !string.IsNullOrEmpty(
		                        serviceInfo.Service.Provider.ProviderDescription)
		                        ? serviceInfo.Service.Provider.ProviderDescription
		                        : (object) DBNull.Value;

		                    command.ExecuteNonQuery();
		                }

		                using (
		                    var command =
		                        new SQLiteCommand(
		                            "REPLACE INTO CURRENCIES (currency_id, currency_name, currency_short_name) VALUES (@currency_id, @currency_name, @currency_short_name)", Connection,
		                                transaction))
		                {
		                    command.Parameters.Add("@currency_id", DbType.Int32);
		                    command.Parameters["@currency_id"].Value = serviceInfo.Service.Currency.CurrencyID;

		                    command.Parameters.Add("@currency_name", DbType.String);
		                    command.Parameters["@currency_name"].Value = !string.IsNullOrEmpty(serviceInfo.Service.Currency.CurrencyName)
		                        ? serviceInfo.Service.Currency.CurrencyName
		                        : (object) DBNull.Value;

		                    command.Parameters.Add("@currency_short_name", DbType.String);
		                    command.Parameters["@currency_short_name"].Value = !string.IsNullOrEmpty(
		                        serviceInfo.Service.Currency.CurrencyShortName)
		                        ? serviceInfo.Service.Currency.CurrencyShortName
		                        : (object) DBNull.Value;

		                    command.ExecuteNonQuery();
		                }

		                // As in the bulk overload, each commission is filed under comm.ServiceID.
		                // Only rows with serviceInfo.Service.ServiceID were deleted above, so a
		                // commission carrying another ID is added next to that service's existing
		                // rows.
		                foreach (var comm in serviceInfo.PayCommissions)
		                {
		                    using (
		                        var command =
		                            new SQLiteCommand(
		                                "REPLACE INTO COMMISSIONS_EX (serv_id, date_from, date_to, time_from, time_to, amount_from, amount_to, comm_rate, comm_sum, comm_min, comm_max, round_left, round_right, round_grain, pay_method_id) VALUES (@serv_id, @date_from, @date_to, @time_from, @time_to, @amount_from, @amount_to, @comm_rate, @comm_sum, @comm_min, @comm_max, @round_left, @round_right, @round_grain, @pay_method_id)", Connection, transaction))
		                    {
		                        command.Parameters.Add("@serv_id", DbType.Int32);
		                        command.Parameters["@serv_id"].Value = comm.ServiceID;

		                        command.Parameters.Add("@date_from", DbType.DateTime);
		                        command.Parameters["@date_from"].Value = comm.DateFrom.HasValue
		                            ? comm.DateFrom.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@date_to", DbType.DateTime);
		                        command.Parameters["@date_to"].Value = comm.DateTo.HasValue
		                            ? comm.DateTo.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@time_from", DbType.Time);
		                        command.Parameters["@time_from"].Value = comm.TimeFrom.HasValue
		                            ? comm.TimeFrom.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@time_to", DbType.Time);
		                        command.Parameters["@time_to"].Value = comm.TimeTo.HasValue
		                            ? comm.TimeTo.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@amount_from", DbType.Decimal);
		                        command.Parameters["@amount_from"].Value = comm.AmountFrom.HasValue
		                            ? comm.AmountFrom.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@amount_to", DbType.Decimal);
		                        command.Parameters["@amount_to"].Value = comm.AmountTo.HasValue
		                            ? comm.AmountTo.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@comm_rate", DbType.Decimal);
		                        command.Parameters["@comm_rate"].Value = comm.CommissionRate.HasValue
		                            ? comm.CommissionRate.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@comm_sum", DbType.Decimal);
		                        command.Parameters["@comm_sum"].Value = comm.CommissionSum.HasValue
		                            ? comm.CommissionSum.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@comm_min", DbType.Decimal);
		                        command.Parameters["@comm_min"].Value = comm.CommissionMin.HasValue
		                            ? comm.CommissionMin.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@comm_max", DbType.Decimal);
		                        command.Parameters["@comm_max"].Value = comm.CommissionMax.HasValue
		                            ? comm.CommissionMax.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@round_left", DbType.Boolean);
		                        command.Parameters["@round_left"].Value = comm.RoundLeft.HasValue
		                            ? comm.RoundLeft.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@round_right", DbType.Boolean);
		                        command.Parameters["@round_right"].Value = comm.RoundRight.HasValue
		                            ? comm.RoundRight.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.Add("@round_grain", DbType.Decimal);
		                        command.Parameters["@round_grain"].Value = comm.RoundGrain.HasValue
		                            ? comm.RoundGrain.Value
		                            : (object) DBNull.Value;

		                        command.Parameters.AddWithValue("@pay_method_id", comm.PaymentMethod);

		                        command.ExecuteNonQuery();
		                    }
		                }

		                // Nothing from this update is visible to other connections until this
		                // single commit.
		                transaction.CheckAndCommit();
		            }
		        }
		    });
		}
		
		/// <summary>
		/// Reads the online_validation flag stored for one service. ExecuteScalar returns the first
		/// column of the first matching row. When no service has that ID it returns null, and the
		/// unboxing cast to bool throws inside ExecuteWithExceptionHandler.
		/// </summary>
		public bool IsOnlineValidated(int serviceId)
		{
			return ExecuteWithExceptionHandler(() =>
			{
				lock (_locker)
				{
					using (var cmd = new SQLiteCommand("SELECT online_validation FROM SERVICES WHERE serv_id = @serv_id", Connection))
					{
						cmd.Parameters.AddWithValue("@serv_id", serviceId);

						return (bool)cmd.ExecuteScalar();
					}
				}
			});
		}

		/// <summary>
		/// Lists the IDs of services whose integrity_data marks them as not valid, as set through
		/// UpdateServiceIntegrity or UpdateServicesIntegrity.
		/// </summary>
		public List<int> NotValidServicesList
		{
			get
			{
				return ExecuteWithExceptionHandler(() =>
				{
					var notValidServices = new List<int>();
					// Only rows whose integrity_data casts to the integer 0 are returned. A NULL
					// value casts to NULL, fails the comparison and is left out, so a service that
					// was never marked appears here only if its column default casts to 0.
					using (var cmd = new SQLiteCommand("SELECT s.serv_id FROM   SERVICES s WHERE  cast(integrity_data as integer) = 0", Connection))
					{

						using (var reader = cmd.ExecuteReader())
						{
							// With no matching rows the loop is skipped, and the caller gets an
							// empty list rather than null.
							if (reader.HasRows)
							{
								while (reader.Read())
								{
									{
										notValidServices.Add(reader.SafeValue<int>("serv_id"));
									}
								}
							}
						}
					}
					return notValidServices;
				});
			}
		}

		/// <summary>
		/// Sets integrity_data for one service. When no row has servId, the UPDATE changes nothing
		/// and raises no error. The flag lasts only until either UpdateServicesInfo overload
		/// rewrites that service row, because their REPLACE resets the column.
		/// </summary>
		public void UpdateServiceIntegrity(int servId, bool integrity)
		{
			ExecuteWithExceptionHandler(() =>
			{
				lock (_locker)
				{

					using (var cmd = new SQLiteCommand("UPDATE SERVICES SET integrity_data = @integrity_data WHERE serv_id = @serv_id", Connection))
					{
						cmd.Parameters.AddWithValue("@serv_id", servId);
						cmd.Parameters.AddWithValue("@integrity_data", integrity);

						// The affected-row count is discarded, so callers cannot tell whether
						// servId matched a service.
						cmd.ExecuteNonQuery();
					}
				}
			});
		}

		/// <summary>
		/// Sets integrity_data on every service row in one UPDATE with no WHERE clause. An empty
		/// SERVICES table makes it a no-op.
		/// </summary>
		public void UpdateServicesIntegrity(bool integrity)
		{
			ExecuteWithExceptionHandler(() =>
			{
				lock (_locker)
				{

					using (var cmd = new SQLiteCommand("UPDATE SERVICES SET integrity_data = @integrity_data", Connection))
					{
						cmd.Parameters.AddWithValue("@integrity_data", integrity);
						cmd.ExecuteNonQuery();
					}
				}
			});
		}
		
		/// <summary>
		/// Removes one service and what depends on it, in one transaction: media used only by this
		/// service, its dictionary entries, its parameters, its commissions and its SERVICES row.
		/// Its group, provider and currency rows are left in place.
		/// </summary>
		public void DeleteServiceInfoById(int serviceId)
		{
			ExecuteWithExceptionHandler(() =>
			{
				lock (_locker)
				{

					using (var transation = Connection.BeginTransaction())
					{
						// This delete has to run before the SERVICE_PARAMS rows are removed,
						// because its subqueries find the media through this service's parameters
						// of page_param_type 3, whose number_value holds a multimedia_id. A media
						// row is removed only if no other service's type-3 parameter and none of
						// the four SERVICES_BUTTONS image columns reference it.
						using (var command = new SQLiteCommand(@"DELETE FROM MULTIMEDIA
																			    WHERE   multimedia_id in (SELECT sp.number_value FROM SERVICE_PARAMS sp WHERE sp.serv_id = @serv_id AND sp.page_param_type = 3 AND sp.number_value IS NOT NULL)
																			    and multimedia_id not in (SELECT sp.number_value FROM SERVICE_PARAMS sp WHERE sp.serv_id <> @serv_id AND sp.page_param_type = 3 AND sp.number_value IS NOT NULL)
																			    and multimedia_id not in (select univarsal_image from SERVICES_BUTTONS where univarsal_image is not null)
																			    and multimedia_id not in (select logo_image from SERVICES_BUTTONS where logo_image is not null)
																			    and multimedia_id not in (select normal_image from SERVICES_BUTTONS where normal_image is not null)
																			    and multimedia_id not in (select hot_image from SERVICES_BUTTONS where hot_image is not null)", Connection, transation))
						{
							// One @serv_id value feeds both the IN and the NOT IN subqueries. The
							// IS NOT NULL filters matter for the NOT IN tests: a single NULL in a
							// NOT IN list makes the test unknown for every row, which would stop
							// any media from being deleted.
							command.Parameters.AddWithValue("@serv_id", serviceId);
							command.ExecuteNonQuery();
						}

						// Dictionary entries are removed here by lang_serv_id and again by serv_id
						// after the service row, so entries linked through either column are
						// removed.
						using (var command = new SQLiteCommand(@"DELETE FROM LANGUAGES_DICTONARY WHERE lang_serv_id = @serv_id", Connection, transation))
						{
							command.Parameters.AddWithValue("@serv_id", serviceId);
							command.ExecuteNonQuery();
						}

						// Parameters go only after the media delete above has used them to find
						// this service's images.
						using (var command = new SQLiteCommand(@"DELETE FROM SERVICE_PARAMS WHERE serv_id = @serv_id", Connection, transation))
						{
							command.Parameters.AddWithValue("@serv_id", serviceId);
							command.ExecuteNonQuery();
						}

						using (var command = new SQLiteCommand(@"DELETE FROM COMMISSIONS_EX WHERE serv_id = @serv_id", Connection, transation))
						{
							command.Parameters.AddWithValue("@serv_id", serviceId);
							command.ExecuteNonQuery();
						}

						// For a serv_id that does not exist, each DELETE simply affects no rows.
						using (var command = new SQLiteCommand(@"DELETE FROM SERVICES WHERE serv_id = @serv_id", Connection, transation))
						{
							command.Parameters.AddWithValue("@serv_id", serviceId);
							command.ExecuteNonQuery();
						}
						
						using (var command = new SQLiteCommand(@"DELETE FROM LANGUAGES_DICTONARY WHERE serv_id = @serv_id", Connection, transation))
						{
							command.Parameters.AddWithValue("@serv_id", serviceId);
							command.ExecuteNonQuery();
						}

						// Nothing is committed until all six deletes succeed. If any of them
						// fails, the uncommitted transaction is disposed and the service stays
						// fully in place.
						transation.CheckAndCommit();
					}
				}
			});
		}
	}
}
