/*
 * Stores one payment service in the local SQLite database. Along with it go the group, provider
 * and currency it points to, its commission rules, its translations and its extra page parameters.
 * UpdateServiceData holds _locker and does all its writes in one transaction on the shared
 * Connection, committed once through CheckAndCommit. The service row is first written with an
 * empty hash. The hash passed in is stored only after every dependent table, group link, category
 * and language entry has been written. Extra parameters whose UpdateMultimedia call returns true
 * are counted, and UpdateServiceIntegrity is called after the commit only when that count is zero.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using LocalStorage;
using Garvifen.BusinessObjects;
using Interfaces.DB;
using Garvifen.BusinessObjects.Media;
using Garvifen.BusinessObjects.Service;

using log4net;

using Garvifen.Terminal.Modules.Helper;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer
    {
        #region Implementation of IDBServiceManager
        /// <summary>
        ///     Метод збереження інформації про платіжну послугу
        /// </summary>
        /// <param name="serviceInfo">Об'єкт з параметрами платіжного сервісу</param>
        /// <param name="serviceHash">Hash платіжного сервісу</param>
        public void UpdateServiceData(ServiceInfo serviceInfo, string serviceHash)
        {
            // Holding _locker for the whole method keeps other code that locks the same object
            // from using Connection while this transaction is open, including the
            // UpdateServiceIntegrity call made after the commit.
            lock (_locker)
            {
                // A null argument is ignored silently: nothing is written, nothing is logged and
                // no transaction is opened.
                if (serviceInfo == null)
                {
                    return;
                }

                // At least one of the two commission lists must be present. The fallback further
                // down copies Commissions into PayCommissions, so this guard is what keeps the
                // commission loop from iterating over null. When both are null the error is logged
                // and the method returns before any table is touched.
                if (serviceInfo.PayCommissions == null && serviceInfo.Commissions == null)
                {
                    Logger.Error($"Не завантажено комісії для сервісу {serviceInfo.ID}");
                    return;
                }
                // Counts extra parameters whose UpdateMultimedia call returned true; it is read
                // after the commit to decide whether UpdateServiceIntegrity runs.
                int mediaContentUpdate = 0;
                // Every command below is created with this transaction. If an exception leaves the
                // using block before CheckAndCommit is reached, the transaction is disposed
                // without that call.
                using (var transaction = Connection.BeginTransaction())
                {
                    // REPLACE INTO deletes any SERVICES row that conflicts on a unique key and
                    // inserts a new one. A service sent again is therefore rewritten as a whole
                    // row rather than merged, and a column given NULL here loses any value it had
                    // before.
                    var queryServices = "REPLACE INTO SERVICES (serv_id, currency_id, group_id, prov_id, serv_name, serv_descr, pay_min, pay_max, online_validation, first_bill, activated, group_priority, main_priority, new_priority, position, button_id, service_hash, search_keys, importance, allow_partial_pay, pay_max_verified, verification_allowed, need_phone_confirmation, max_non_identified_sum, allow_duplicates_payments, validation_timeout, service_category_id, nfc_priority, is_payout_service, is_chewed, is_excluded_from_cart, lang_dict_id) "
                                        + "VALUES (@serv_id, @currency_id, @group_id, @prov_id, @serv_name, @serv_descr, @pay_min, @pay_max, @online_validation, @first_bill, @activated, @group_priority, @main_priority, @new_priority, @position, @button_id, @service_hash, @search_keys, @importance, @allow_partial_pay, @pay_max_verified, @verification_allowed, @need_phone_confirmation, @max_non_identified_sum, @allow_duplicates_payments, @validation_timeout, @service_category_id, @nfc_priority, @is_payout_service, @is_chewed, @is_excluded_from_cart, @lang_dict_id)";
                    using (var cmdServices = new SQLiteCommand(queryServices, Connection, transaction))
                    {
                        // Service, Currency, ServicesGroup and Provider are dereferenced without
                        // checks. Each must be non-null, or an exception is thrown inside the open
                        // transaction.
                        cmdServices.Parameters.Add("@serv_id", DbType.Int32).Value = serviceInfo.Service.ServiceID;
                        cmdServices.Parameters.Add("@currency_id", DbType.Int32).Value = serviceInfo.Service.Currency.CurrencyID;
                        cmdServices.Parameters.Add("@group_id", DbType.Int32).Value = serviceInfo.Service.ServicesGroup.GroupID;
                        cmdServices.Parameters.Add("@prov_id", DbType.Int32).Value = serviceInfo.Service.Provider.ProviderID;
                        cmdServices.Parameters.Add("@serv_name", DbType.String).Value = serviceInfo.Service.ServiceName;
                        // An empty description is stored as NULL rather than an empty string, so
                        // null and "" read back the same way.
                        cmdServices.Parameters.Add("@serv_descr", DbType.String).Value = string.IsNullOrEmpty(serviceInfo.Service.ServiceDescription) ? (object)DBNull.Value : serviceInfo.Service.ServiceDescription;
                        // Nullable numbers follow one pattern: HasValue selects the value boxed as
                        // object, otherwise DBNull.Value is used. For example, PayMin null stores
                        // NULL in pay_min, and PayMin 10.50 stores 10.50. The object cast is
                        // needed so both branches of the conditional share one type.
                        cmdServices.Parameters.Add("@pay_min", DbType.Decimal).Value = serviceInfo.Service.PayMin.HasValue ? (object)serviceInfo.Service.PayMin.GetValueOrDefault() : DBNull.Value;
                        cmdServices.Parameters.Add("@pay_max", DbType.Decimal).Value = serviceInfo.Service.PayMax.HasValue ? (object)serviceInfo.Service.PayMax.GetValueOrDefault() : DBNull.Value;
                        cmdServices.Parameters.Add("@online_validation", DbType.Boolean).Value = serviceInfo.Service.OnlineValidation;
                        cmdServices.Parameters.Add("@first_bill", DbType.Int32).Value = serviceInfo.Service.FirstBill.HasValue ? (object)serviceInfo.Service.FirstBill.GetValueOrDefault() : DBNull.Value;
                        cmdServices.Parameters.Add("@activated", DbType.Boolean).Value = serviceInfo.Service.Activated;
                        cmdServices.Parameters.Add("@group_priority", DbType.Int32).Value = serviceInfo.Service.GroupPriority.HasValue ? (object)serviceInfo.Service.GroupPriority.GetValueOrDefault() : DBNull.Value;
                        cmdServices.Parameters.Add("@main_priority", DbType.Int32).Value = serviceInfo.Service.MainPriority.HasValue ? (object)serviceInfo.Service.MainPriority.GetValueOrDefault() : DBNull.Value;
                        cmdServices.Parameters.Add("@new_priority", DbType.Int32).Value = serviceInfo.Service.NewPriority.HasValue ? (object)serviceInfo.Service.NewPriority.GetValueOrDefault() : DBNull.Value;
                        cmdServices.Parameters.Add("@position", DbType.Int32).Value = serviceInfo.Service.Position.HasValue ? (object)serviceInfo.Service.Position.GetValueOrDefault() : DBNull.Value;
                        cmdServices.Parameters.Add("@button_id", DbType.Int32).Value = serviceInfo.Service.ParentButtonId.HasValue ? (object)serviceInfo.Service.ParentButtonId.GetValueOrDefault() : DBNull.Value;
                        // The hash column is deliberately left empty here. The real serviceHash is
                        // written by the UPDATE near the end, after all related tables are filled
                        // in the same transaction.
                        cmdServices.Parameters.Add("@service_hash", DbType.String).Value = string.Empty;
                        // SearchKeys is passed as it is, without the empty-to-NULL conversion
                        // applied to the description.
                        cmdServices.Parameters.Add("@search_keys", DbType.String).Value = serviceInfo.Service.SearchKeys;
                        cmdServices.Parameters.Add("@importance", DbType.Int32).Value = serviceInfo.Service.Importance.HasValue ? (object)serviceInfo.Service.Importance.GetValueOrDefault() : DBNull.Value;
                        cmdServices.Parameters.Add("@allow_partial_pay", DbType.Boolean).Value = serviceInfo.Service.AllowPartialPay;

                        // From here on, parameters are added first and then assigned by name. The
                        // bound values are the same as when assigning directly on Add.
                        cmdServices.Parameters.Add("@pay_max_verified", DbType.Decimal);
                        cmdServices.Parameters["@pay_max_verified"].Value = serviceInfo.Service.PayMaxVerified.HasValue
                                                                                ? (object)serviceInfo.Service.PayMaxVerified.GetValueOrDefault()
                                                                                : DBNull.Value;

                        cmdServices.Parameters.Add("@verification_allowed", DbType.Boolean);
                        cmdServices.Parameters["@verification_allowed"].Value = serviceInfo.Service.VerificationAllowed;

                        cmdServices.Parameters.Add("@need_phone_confirmation", DbType.Boolean);
                        cmdServices.Parameters["@need_phone_confirmation"].Value = serviceInfo.Service.NeedPhoneConfirmation;

                        cmdServices.Parameters.Add("@max_non_identified_sum", DbType.Decimal);
                        cmdServices.Parameters["@max_non_identified_sum"].Value = serviceInfo.Service.MaxNonIdentifiedSum.HasValue
                                                                                    ? (object)serviceInfo.Service.MaxNonIdentifiedSum.GetValueOrDefault()
                                                                                    : DBNull.Value;

                        cmdServices.Parameters.Add("@allow_duplicates_payments", DbType.Boolean);
                        cmdServices.Parameters["@allow_duplicates_payments"].Value = serviceInfo.Service.AllowDuplicatesPayments.HasValue
                                                                                        ? (object)serviceInfo.Service.AllowDuplicatesPayments.GetValueOrDefault()
                                                                                        : DBNull.Value;

                        cmdServices.Parameters.Add("@validation_timeout", DbType.Int32);
                        cmdServices.Parameters["@validation_timeout"].Value = serviceInfo.Service.ValidationTimeout.HasValue
                                                                                ? (object)serviceInfo.Service.ValidationTimeout.GetValueOrDefault()
                                                                                : DBNull.Value;

                        // The null-conditional chain yields null when ServiceCategory is missing,
                        // and ?? turns that into DBNull. The object cast lets the integer and
                        // DBNull share one expression.
                        cmdServices.Parameters.Add("@service_category_id", DbType.Int32).Value = serviceInfo.Service?.ServiceCategory?.ServiceCategoryId
                                                                                                     ?? (object)DBNull.Value;

                        cmdServices.Parameters.Add("@nfc_priority", DbType.Int32);
                        // A missing NfcPriority becomes NULL in nfc_priority through the same ??
                        // pattern.
                        cmdServices.Parameters["@nfc_priority"].Value = serviceInfo.Service?.NfcPriority
                                                                        ?? (object)DBNull.Value;

                        cmdServices.Parameters.Add("@is_payout_service", DbType.Boolean);
                        cmdServices.Parameters["@is_payout_service"].Value = serviceInfo.Service.IsPayoutService;

                        cmdServices.Parameters.Add("@is_excluded_from_cart", DbType.Boolean);
                        cmdServices.Parameters["@is_excluded_from_cart"].Value = serviceInfo.Service.IsExcludedFromCart;

                        cmdServices.Parameters.Add("@is_chewed", DbType.Boolean);
                        cmdServices.Parameters["@is_chewed"].Value = serviceInfo.Service.IsChewed;

                        cmdServices.Parameters.Add("@lang_dict_id", DbType.Int32);
                        // The same pattern applies to the language: a service without
                        // ServiceLanguage stores NULL in lang_dict_id.
                        cmdServices.Parameters["@lang_dict_id"].Value = serviceInfo.Service?.ServiceLanguage?.LanguageId ?? (object)DBNull.Value;

                        cmdServices.ExecuteNonQuery();
                    }

                    // countGroups is reused for the provider and currency checks below. It is
                    // overwritten each time before it is read.
                    int countGroups;
                    // A group counts as existing only if both its id and its duplicate-check
                    // details match. Empty or null details select the IS NULL form, because = NULL
                    // never matches in SQL. For example, GroupID 7 with details "" builds "...
                    // where group_id = 7 AND details_for_checking_duplicates IS NULL". A non-empty
                    // value builds "= @details_for_checking_duplicates" instead.
                    using (var cmd = new SQLiteCommand("select count(group_id) from SERVICE_GROUPS where group_id = "
                                                       + serviceInfo.Service.ServicesGroup.GroupID
                                                       + " AND details_for_checking_duplicates "
                                                       + (string.IsNullOrEmpty(serviceInfo.Service.ServicesGroup.DetailsForCheckingDuplicates)
                                                              ? "IS NULL"
                                                              : "= @details_for_checking_duplicates"), Connection, transaction))
                    {
                        // The parameter is bound only when the query text contains it, using the
                        // same emptiness test that chose the query form.
                        if (!string.IsNullOrEmpty(serviceInfo.Service.ServicesGroup.DetailsForCheckingDuplicates))
                        {
                            cmd.Parameters.AddWithValue("@details_for_checking_duplicates", serviceInfo.Service.ServicesGroup.DetailsForCheckingDuplicates);
                        }
                        // ExecuteScalar returns the COUNT result, converted to int; zero means no
                        // matching row.
                        countGroups = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                    // A zero count covers both a missing group and a group whose stored details
                    // differ. In the second case REPLACE overwrites the stored row if group_id is
                    // a unique key.
                    if (countGroups == 0)
                    {
                        // A group written here gets is_hidden = 1 as a literal in the SQL. An
                        // already matching group is instead made visible in the else branch, so
                        // is_hidden depends on which branch ran.
                        queryServices =
                            "REPLACE INTO SERVICE_GROUPS (group_id, group_name, group_descr, details_for_checking_duplicates, is_hidden) VALUES (@group_id, @group_name, @group_descr, @details_for_checking_duplicates, 1)";
                        using (var cmdServices = new SQLiteCommand(queryServices, Connection, transaction))
                        {
                            cmdServices.Parameters.Add("@group_id", DbType.Int32);
                            cmdServices.Parameters["@group_id"].Value = serviceInfo.Service.ServicesGroup.GroupID;

                            cmdServices.Parameters.Add("@group_name", DbType.String);
                            cmdServices.Parameters["@group_name"].Value = serviceInfo.Service.ServicesGroup.GroupName;

                            cmdServices.Parameters.Add("@group_descr", DbType.String);
                            cmdServices.Parameters["@group_descr"].Value = string.IsNullOrEmpty(serviceInfo.Service.ServicesGroup.GroupDescription)
                                                                               ? (object)DBNull.Value
                                                                               : serviceInfo.Service.ServicesGroup.GroupDescription;

                            cmdServices.Parameters.Add("@details_for_checking_duplicates", DbType.String);
                            cmdServices.Parameters["@details_for_checking_duplicates"].Value = string.IsNullOrEmpty(serviceInfo.Service.ServicesGroup.DetailsForCheckingDuplicates)
                                                                               ? (object)DBNull.Value
                                                                               : serviceInfo.Service.ServicesGroup.DetailsForCheckingDuplicates;

                            cmdServices.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        // GroupID is formatted into the SQL text as a number. This branch changes
                        // only visibility; the stored name, description and details stay as they
                        // are.
                        using (var cmd = new SQLiteCommand($"UPDATE SERVICE_GROUPS SET is_hidden = 0 WHERE group_id = {serviceInfo.Service.ServicesGroup.GroupID} ", Connection, transaction))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // A provider is inserted only when no row with this id exists. An existing
                    // provider keeps its stored name and description even if the incoming ones
                    // differ.
                    using (var cmd = new SQLiteCommand("select count(prov_id) from PROVIDERS where prov_id = " + serviceInfo.Service.Provider.ProviderID, Connection, transaction))
                    {
                        countGroups = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                    if (countGroups == 0)
                    {
                        // Empty provider descriptions are stored as NULL, matching the handling of
                        // service and group descriptions.
                        queryServices = "REPLACE INTO PROVIDERS (prov_id, prov_name, prov_descr) VALUES (@prov_id, @prov_name, @prov_descr)";
                        using (var cmdServices = new SQLiteCommand(queryServices, Connection, transaction))
                        {
                            cmdServices.Parameters.Add("@prov_id", DbType.Int32);
                            cmdServices.Parameters["@prov_id"].Value = serviceInfo.Service.Provider.ProviderID;

                            cmdServices.Parameters.Add("@prov_name", DbType.String);
                            cmdServices.Parameters["@prov_name"].Value = serviceInfo.Service.Provider.ProviderName;

                            cmdServices.Parameters.Add("@prov_descr", DbType.String);
                            cmdServices.Parameters["@prov_descr"].Value = string.IsNullOrEmpty(serviceInfo.Service.Provider.ProviderDescription)
                                                                              ? (object)DBNull.Value
                                                                              : serviceInfo.Service.Provider.ProviderDescription;

                            cmdServices.ExecuteNonQuery();
                        }
                    }
                    // Currencies follow the same insert-if-missing rule, keyed on currency_id. An
                    // existing currency is never updated here.
                    using (var cmd = new SQLiteCommand(
                        "select count(currency_id) from CURRENCIES where currency_id = " + serviceInfo.Service.Currency.CurrencyID, Connection,
                        transaction))
                    {
                        countGroups = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                    // When the currency is missing, empty full or short names are written as NULL
                    // rather than empty strings.
                    if (countGroups == 0)
                    {
                        queryServices =
                            "REPLACE INTO CURRENCIES (currency_id, currency_name, currency_short_name) VALUES (@currency_id, @currency_name, @currency_short_name)";
                        using (var cmdServices = new SQLiteCommand(queryServices, Connection, transaction))
                        {
                            cmdServices.Parameters.Add("@currency_id", DbType.Int32);
                            cmdServices.Parameters["@currency_id"].Value = serviceInfo.Service.Currency.CurrencyID;

                            cmdServices.Parameters.Add("@currency_name", DbType.String);
                            cmdServices.Parameters["@currency_name"].Value = string.IsNullOrEmpty(serviceInfo.Service.Currency.CurrencyName)
                                                                                 ? (object)DBNull.Value
                                                                                 : serviceInfo.Service.Currency.CurrencyName;

                            cmdServices.Parameters.Add("@currency_short_name", DbType.String);
                            cmdServices.Parameters["@currency_short_name"].Value =
                                string.IsNullOrEmpty(serviceInfo.Service.Currency.CurrencyShortName) ? (object)DBNull.Value : serviceInfo.Service.Currency.CurrencyShortName;

                            cmdServices.ExecuteNonQuery();
                        }
                    }
                    #region Комісія
                    // When PayCommissions is null, Commissions is stored instead; the guard at the
                    // top ensures it is then non-null. The assignment changes the caller's
                    // ServiceInfo, so PayCommissions stays set after this method returns.
                    if (serviceInfo.PayCommissions == null)
                    {
                        // немає комісії за платіж
                        // сохраняемся для сервиса, вдруг она появится
                        serviceInfo.PayCommissions = serviceInfo.Commissions;
                    }
                    // Each commission is written with REPLACE and no prior delete. Rows stored
                    // earlier for this service that don't collide with the new ones on a unique
                    // key remain in COMMISSIONS_EX. An empty list writes nothing.
                    foreach (var payCommission in serviceInfo.PayCommissions)
                    {
                        queryServices =
                            "REPLACE INTO COMMISSIONS_EX (serv_id, date_from, date_to, time_from, time_to, amount_from, amount_to, comm_rate, comm_sum, comm_min, comm_max, round_left, round_right, round_grain, pay_method_id) "
                            + "VALUES (@serv_id, @date_from, @date_to, @time_from, @time_to, @amount_from, @amount_to, @comm_rate, @comm_sum, @comm_min, @comm_max, @round_left, @round_right, @round_grain, @pay_method_id)";
                        using (var cmdServices = new SQLiteCommand(queryServices, Connection, transaction))
                        {
                            cmdServices.Parameters.Add("@serv_id", DbType.Int32);
                            // serv_id is taken from each commission object itself, not from
                            // serviceInfo.Service.ServiceID.
                            cmdServices.Parameters["@serv_id"].Value = payCommission.ServiceID;

                            cmdServices.Parameters.Add("@date_from", DbType.DateTime);
                            // Missing date and time bounds are stored as NULL, not as default
                            // DateTime or TimeSpan values.
                            cmdServices.Parameters["@date_from"].Value = payCommission.DateFrom.HasValue
                                                                            ? (object)payCommission.DateFrom.GetValueOrDefault()
                                                                            : DBNull.Value;

                            cmdServices.Parameters.Add("@date_to", DbType.DateTime);
                            cmdServices.Parameters["@date_to"].Value = payCommission.DateTo.HasValue ? (object)payCommission.DateTo.GetValueOrDefault() : DBNull.Value;

                            cmdServices.Parameters.Add("@time_from", DbType.Time);
                            cmdServices.Parameters["@time_from"].Value = payCommission.TimeFrom.HasValue
                                                                            ? (object)payCommission.TimeFrom.GetValueOrDefault()
                                                                            : DBNull.Value;

                            cmdServices.Parameters.Add("@time_to", DbType.Time);
                            cmdServices.Parameters["@time_to"].Value = payCommission.TimeTo.HasValue ? (object)payCommission.TimeTo.GetValueOrDefault() : DBNull.Value;

                            cmdServices.Parameters.Add("@amount_from", DbType.Decimal);
                            cmdServices.Parameters["@amount_from"].Value = payCommission.AmountFrom.HasValue
                                                                              ? (object)payCommission.AmountFrom.GetValueOrDefault()
                                                                              : DBNull.Value;

                            cmdServices.Parameters.Add("@amount_to", DbType.Decimal);
                            cmdServices.Parameters["@amount_to"].Value = payCommission.AmountTo.HasValue ? (object)payCommission.AmountTo.GetValueOrDefault() : DBNull.Value;

                            cmdServices.Parameters.Add("@comm_rate", DbType.Decimal);
                            cmdServices.Parameters["@comm_rate"].Value = payCommission.CommissionRate.HasValue
                                                                            ? (object)payCommission.CommissionRate.GetValueOrDefault()
                                                                            : DBNull.Value;

                            cmdServices.Parameters.Add("@comm_sum", DbType.Decimal);
                            cmdServices.Parameters["@comm_sum"].Value = payCommission.CommissionSum.HasValue
                                                                            ? (object)payCommission.CommissionSum.GetValueOrDefault()
                                                                            : DBNull.Value;

                            cmdServices.Parameters.Add("@comm_min", DbType.Decimal);
                            cmdServices.Parameters["@comm_min"].Value = payCommission.CommissionMin.HasValue
                                                                            ? (object)payCommission.CommissionMin.GetValueOrDefault()
                                                                            : DBNull.Value;

                            cmdServices.Parameters.Add("@comm_max", DbType.Decimal);
                            cmdServices.Parameters["@comm_max"].Value = payCommission.CommissionMax.HasValue
                                                                            ? (object)payCommission.CommissionMax.GetValueOrDefault()
                                                                            : DBNull.Value;

                            // Rounding flags are nullable booleans, so an absent flag is stored as
                            // NULL rather than false.
                            cmdServices.Parameters.Add("@round_left", DbType.Boolean);
                            cmdServices.Parameters["@round_left"].Value = payCommission.RoundLeft.HasValue 
                                                                              ? (object)payCommission.RoundLeft.GetValueOrDefault()
                                                                              : DBNull.Value;

                            cmdServices.Parameters.Add("@round_right", DbType.Boolean);
                            cmdServices.Parameters["@round_right"].Value = payCommission.RoundRight.HasValue
                                                                              ? (object)payCommission.RoundRight.GetValueOrDefault()
                                                                              : DBNull.Value;

                            cmdServices.Parameters.Add("@round_grain", DbType.Decimal);
                            cmdServices.Parameters["@round_grain"].Value = payCommission.RoundGrain.HasValue ? (object)payCommission.RoundGrain.GetValueOrDefault() : DBNull.Value;

                            // AddWithValue infers the parameter type from PaymentMethod's runtime
                            // value, unlike the explicitly typed parameters above it.
                            cmdServices.Parameters.AddWithValue("@pay_method_id", payCommission.PaymentMethod);

                            cmdServices.ExecuteNonQuery();
                        }
                    }
                    #endregion Комісія

                    #region Переклад
                    // Translations are written only when Language is non-null. Each entry replaces
                    // a row that conflicts on a unique key, and no dictionary rows are deleted
                    // here.
                    if (serviceInfo.Service.Language != null)
                    {
                        queryServices =
                            "REPLACE INTO LANGUAGES_DICTONARY (lang_id, lang_dict_id, lang_serv_id, sub_item, value) "
                            + "VALUES (@lang_id, @lang_dict_id, @lang_serv_id, @sub_item, @value)";
                        foreach (var servicePageLangParam in serviceInfo.Service.Language)
                        {
                            // A new command is built for every entry from the same query text and
                            // disposed after its single execution.
                            using (var cmdServices = new SQLiteCommand(queryServices, Connection, transaction))
                            {
                                cmdServices.Parameters.Add("@lang_id", DbType.Int32);
                                cmdServices.Parameters["@lang_id"].Value = servicePageLangParam.LangID;

                                cmdServices.Parameters.Add("@lang_dict_id", DbType.Int32);
                                cmdServices.Parameters["@lang_dict_id"].Value = servicePageLangParam.LangDictID;

                                cmdServices.Parameters.Add("@lang_serv_id", DbType.Int32);
                                cmdServices.Parameters["@lang_serv_id"].Value = servicePageLangParam.LangServID;

                                cmdServices.Parameters.Add("@sub_item", DbType.String);
                                cmdServices.Parameters["@sub_item"].Value = servicePageLangParam.SubItem;

                                cmdServices.Parameters.Add("@value", DbType.String);
                                cmdServices.Parameters["@value"].Value = servicePageLangParam.Value;

                                cmdServices.ExecuteNonQuery();
                            }
                        }
                    }

                    #endregion Переклад
                    #region Додаткові параметри
                    // A null ServiceParams leaves stored parameters untouched. A non-null list,
                    // even an empty one, first deletes every SERVICE_PARAMS row of this service,
                    // so the list becomes the complete set; an empty list clears them all.
                    if (serviceInfo.Service.ServiceParams != null)
                    {
                        // A plain INSERT is used here because the DELETE below has already removed
                        // this service's rows before any insert runs.
                        queryServices =
                            "INSERT INTO SERVICE_PARAMS (serv_id, page_param_id, param_subitem, parent_page_param_id, page_param_type, page_param_name, varchar_value, number_value) "
                            + "VALUES (@serv_id, @page_param_id, @param_subitem, @parent_page_param_id, @page_param_type, @page_param_name, @varchar_value, @number_value)";

                        // The delete must run before the loop. Otherwise rows inserted by the loop
                        // could be removed, or old rows would sit beside the new ones.
                        using (var cmdServices = new SQLiteCommand("DELETE FROM SERVICE_PARAMS WHERE serv_id=@serv_id", Connection, transaction))
                        {
                            cmdServices.Parameters.Add("@serv_id", DbType.Int32);
                            cmdServices.Parameters["@serv_id"].Value = serviceInfo.Service.ServiceID;
                            cmdServices.ExecuteNonQuery();
                        }
                        // Each parameter is inserted first, and then its Multimedia is passed to
                        // UpdateMultimedia with the same transaction.
                        foreach (var serviceParam in serviceInfo.Service.ServiceParams)
                        {
                            using (var cmdInsertParam = new SQLiteCommand(queryServices, Connection, transaction))
                            {
                                cmdInsertParam.Parameters.Add("@serv_id", DbType.Int32);
                                // Unlike commissions, serv_id here comes from the service itself
                                // rather than from the parameter object.
                                cmdInsertParam.Parameters["@serv_id"].Value = serviceInfo.Service.ServiceID;

                                cmdInsertParam.Parameters.Add("@page_param_id", DbType.Int32);
                                cmdInsertParam.Parameters["@page_param_id"].Value = serviceParam.PageParamId;

                                cmdInsertParam.Parameters.Add("@param_subitem", DbType.String);
                                cmdInsertParam.Parameters["@param_subitem"].Value = serviceParam.ParamSubitem;

                                cmdInsertParam.Parameters.Add("@parent_page_param_id", DbType.Int32);
                                cmdInsertParam.Parameters["@parent_page_param_id"].Value = serviceParam.ParentPageParamId;

                                cmdInsertParam.Parameters.Add("@page_param_type", DbType.Int32);
                                cmdInsertParam.Parameters["@page_param_type"].Value = serviceParam.PageParamType;

                                cmdInsertParam.Parameters.Add("@page_param_name", DbType.String);
                                cmdInsertParam.Parameters["@page_param_name"].Value = serviceParam.PageParamName;

                                cmdInsertParam.Parameters.Add("@varchar_value", DbType.String);
                                cmdInsertParam.Parameters["@varchar_value"].Value = serviceParam.VarcharValue;

                                cmdInsertParam.Parameters.Add("@number_value", DbType.Decimal);
                                cmdInsertParam.Parameters["@number_value"].Value = serviceParam.NumberValue;

                                cmdInsertParam.ExecuteNonQuery();
                            }

                            // Each true result increments the counter. For example, three
                            // parameters of which one reports true leave mediaContentUpdate at 1,
                            // so UpdateServiceIntegrity is skipped after the commit.
                            if (UpdateMultimedia(serviceParam.Multimedia, transaction))
                            {
                                mediaContentUpdate++;
                            }
                        }
                    }

                    #endregion Додаткові параметри

                    #region Оновлення hash
                    // The hash is written last in the transaction, so the stored hash becomes
                    // non-empty only after every table above has been written.
                    queryServices = "UPDATE SERVICES SET service_hash = @service_hash WHERE (serv_id = @serv_id)";
                    using (var cmdServices = new SQLiteCommand(queryServices, Connection, transaction))
                    {
                        cmdServices.Parameters.Add("@serv_id", DbType.Int32).Value = serviceInfo.Service.ServiceID;
                        cmdServices.Parameters.Add("@service_hash", DbType.String).Value = serviceHash;
                        cmdServices.ExecuteNonQuery();
                    }
                    #endregion Оновлення hash

                    #region Оновлення груп сервісів
                    // When ServiceGroups is null, the chain passes null rather than an empty
                    // sequence. The Select is lazy, so group ids are read only when
                    // UpdateServicesGroupsForService enumerates them.
                    UpdateServicesGroupsForService(transaction, serviceInfo.Service.ServiceID, serviceInfo.Service?.ServiceGroups?.Select(x => x.GroupID));
                    #endregion

                    #region Оновлення категорій сервісів
                    // The ServiceCategory object itself is passed and may be null.
                    UpdateServiceCategories(transaction, serviceInfo.Service.ServiceCategory);
                    #endregion

                    #region Оновлення доступності мов до сервісів
                    // The language availability update uses the same transaction, so it is part of
                    // the single commit below.
                    UpdateServiceLanguage(serviceInfo.Service.ServiceID, serviceInfo.Service.ServiceLanguage, transaction);
                    #endregion

                    // This is the single commit point for every write above; it is reached only if
                    // no earlier step threw.
                    transaction.CheckAndCommit(true);
                    // This runs after the commit while _locker is still held.
                    // UpdateServiceIntegrity gets no transaction object, so its work is not part
                    // of the commit above.
                    if (mediaContentUpdate == 0)
                    {
                        // The service id and true are passed when no multimedia update returned
                        // true. When any did, this call is skipped.
                        UpdateServiceIntegrity(serviceInfo.Service.ServiceID, true);
                    }
                }
            }
        }
        #endregion
    }
}
