/*
 * Reads service definitions from the terminal's local SQLite database and turns them into
 * ServiceInfo objects. GetServiceInfo is the central loader: it runs one joined query for a
 * service id and builds the full object, including provider, group, currency, category and
 * localized names. The lookups for special services first find a serv_id through a SERVICE_PARAMS
 * setting, then hand that id to GetServiceInfo or GetServicesByPageParamName. Most public lookups
 * run inside ExecuteWithExceptionHandler, and three of them also go through ServicesCacheManager
 * with a string key. The brief list methods read only serv_id and activated, for cases where the
 * full object is not needed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Media;
using Garvifen.BusinessObjects.Service;
using Interfaces;
using Interfaces.DB;
using Interfaces.Repository;
using log4net;
using Garvifen.Terminal.Modules.Helper;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer : IDBServerAddressManager, IDBAuthorizeManager, IDbAdManager, IDBBillsManager,
        IDBButtonsManager, IDBCashSnapshotManager, IDBServiceCardManager, IDBCassetteManager, IDBCertificates,
        IDBKioskDeviceManager, IDBDetailsManager, IDBEventManager, IExecuteQuery, IDBKioskData, IDBKioskLockManager, IDBLanguageManager,
        IDBPaymentMethodManager, IDBLogsManager, IDBMultimediaManager, IDBPaymentContext, IDBPaymentManager, IDBAdvertisementManager,
        IDBDispenserManager, IDBPayoutManager, IDBRequestCacheManager, IRestoreDatabasePassword, IDBServiceManager, IDBStatisticManager,
        IDBSurveyManager, IDBTerminalEvaluations, IDBToDos, IDBTrafficManager, IDBUiResourcesManager, IDBUserManager, ITerminalDbLayer,
        IDBManager, IInitializable, IDBTerminalDataProvider, IDBKioskEventManager, IDBSettingsConfig
    {
        /// <summary>
        /// Возвращает сервис пополнения карты по умолчанию
        /// </summary>
        /// <param name="withoutPayMethod">Возвращает сервис по умолчанию, за исключением при оплате определенным методом</param>
        /// <returns></returns>
        private ServiceInfo GetDefaultCardReplenishmentService(int withoutPayMethod = 0)
        {
            // The pay-method exclusion is added to the JOIN condition, not to WHERE, and the join
            // is inner. With withoutPayMethod = 3 the join reads "com.serv_id = sp.serv_id AND
            // com.pay_method_id <> 3", so a service whose only COMMISSIONS_EX rows are for method
            // 3 drops out completely. The default 0 adds nothing to the join. A service with
            // several matching commission rows comes back once per row, but only the first row is
            // read below.
            var query = "SELECT sp.serv_id FROM SERVICE_PARAMS AS sp JOIN COMMISSIONS_EX com ON com.serv_id = sp.serv_id "
                      + (withoutPayMethod != 0
                          ? string.Format("AND com.pay_method_id <> {0}", withoutPayMethod)
                          : string.Empty)
                      + Environment.NewLine
                      + "WHERE sp.page_param_name = 'DefaultCardReplenishment'       AND (sp.varchar_value IS NOT NULL AND sp.varchar_value != '')       ";

            // Stays null when no row qualifies. In that case no service is loaded and the method
            // returns null.
            int ? result = null;
            using (var command = new SQLiteCommand(query, Connection))
            {
                using (var resultSet = command.ExecuteReader())
                {
                    // Only the first row is read. If several services are marked
                    // DefaultCardReplenishment, the database's row order decides which one wins.
                    if (resultSet.HasRows)
                    {
                        resultSet.Read();
                        result = resultSet.SafeValue<int?>("serv_id");
                    }
                }
            }

            // The full object, with its commissions, comes from GetServiceInfo. That call can
            // itself return null if the id no longer matches a joined SERVICES row.
            var serviceInfo = result.HasValue
                ? GetServiceInfo(result.Value)
                : null;
            if (serviceInfo != null)
            {
                // Marks the result so callers can tell it was chosen as the default replenishment
                // service and was not requested directly.
                serviceInfo.IsDefaultFallback = true;
            }

            return serviceInfo;
        }

        /// <summary>
        /// Возвращает сервис Универсального платежа.
        /// </summary>
        public ServiceInfo GetUniversalPaymentService()
        {
            // The cache key is the method name plus "()", taken outside the lambda, so all calls
            // share one entry. The factory runs under ExecuteWithExceptionHandler, and 720 is
            // passed to the cache unchanged.
            return ServicesCacheManager.GetCache(
                                                 MethodBase.GetCurrentMethod().Name + "()",
                                                 () =>
                                                 ExecuteWithExceptionHandler(
                                                                             () =>
                                                                             {
                                                                                 // A service counts only if its
                                                                                 // UniversalPaymentService parameter has a non-empty
                                                                                 // varchar_value. The value itself is not read; only
                                                                                 // the serv_id of the first matching row is used.
                                                                                 var query =
                                                                                     "SELECT serv_id FROM SERVICE_PARAMS WHERE page_param_name = 'UniversalPaymentService' and (varchar_value is not null and varchar_value != '')";

                                                                                 int? serviceId = null;
                                                                                 using (var command = new SQLiteCommand(query, Connection))
                                                                                 {
                                                                                     using (var resultSet = command.ExecuteReader())
                                                                                     {
                                                                                         if (resultSet.HasRows)
                                                                                         {
                                                                                             resultSet.Read();
                                                                                             serviceId = resultSet.SafeValue<int?>("serv_id");
                                                                                         }
                                                                                     }
                                                                                 }

                                                                                 // With no configured service the factory returns
                                                                                 // null instead of calling GetServiceInfo. Whether
                                                                                 // the cache keeps that null is decided inside
                                                                                 // ServicesCacheManager.
                                                                                 if (!serviceId.HasValue)
                                                                                 {
                                                                                     return null;
                                                                                 }

                                                                                 return GetServiceInfo(serviceId.Value);
                                                                             }), 720
                                                );
        }

        /// <summary>
        /// Получить сервис для меню помощь военнослужащим.
        /// </summary>
        public ServiceInfo GetArmyAssistanceService(int payMethodId = 0, bool includePayoutService = false, bool isCart = false)
        {
            // Each argument combination gets its own cache entry. For example, payMethodId = 2,
            // includePayoutService = false and isCart = true give the key
            // "GetArmyAssistanceService(2, False, True)", because the bools are formatted as
            // True/False.
            return ServicesCacheManager.GetCache(
                $"{MethodBase.GetCurrentMethod().Name}({payMethodId}, {includePayoutService}, {isCart})",
                () =>
                    ExecuteWithExceptionHandler(
                        () =>
                        {
                            // Passes the single page parameter name ArmyAssistanceService through
                            // the shared multi-service lookup, along with the pay method, payout
                            // and cart filters. The second argument is null.
                            var servInfo = GetServicesByPageParamName(new List<string>() { "ArmyAssistanceService" }, null, payMethodId, includePayoutService, isCart);
                            if (servInfo == null)
                            {
                                return null;
                            }

                            // Only the first service of the returned list is used; an empty list
                            // gives null.
                            return servInfo.FirstOrDefault();
                        }), 720
                );
        }

        /// <summary>
        /// Возвращает сервис перевода
        /// </summary>
        public ServiceInfo GetMoneyTranferCardRegistarationService()
        {
            // Cached under one fixed key, built the same way as in GetUniversalPaymentService.
            return ServicesCacheManager.GetCache(
                                                 MethodBase.GetCurrentMethod().Name + "()",
                                                 () =>
                                                 ExecuteWithExceptionHandler(
                                                                             () =>
                                                                             {

                                                                                 // Matched on an exact EntryPage value, not on a
                                                                                 // dedicated flag parameter. A service whose entry
                                                                                 // page differs in any character is not found. The
                                                                                 // first matching row wins.
                                                                                 var query = "SELECT serv_id FROM SERVICE_PARAMS WHERE page_param_name = 'EntryPage' AND varchar_value = 'MoneyTransfers/CardRegistration' ";
                                                                                 int? serviceId = null;
                                                                                 using (var command = new SQLiteCommand(query, Connection))
                                                                                 {
                                                                                     using (var resultSet = command.ExecuteReader())
                                                                                     {
                                                                                         if (resultSet.HasRows)
                                                                                         {
                                                                                             resultSet.Read();
                                                                                             serviceId = resultSet.SafeValue<int?>("serv_id");
                                                                                         }
                                                                                     }
                                                                                 }

                                                                                 // A missing entry page setting gives null without a
                                                                                 // second query.
                                                                                 if (!serviceId.HasValue)
                                                                                 {
                                                                                     return null;
                                                                                 }

                                                                                 return GetServiceInfo(serviceId.Value);
                                                                             }), 720
                                                );
        }

        /// <summary>
        /// Reports whether at least one SERVICE_PARAMS row has a ServiceIdentity parameter whose
        /// varchar_value equals the given value. It is not cached, so every call hits the database.
        /// </summary>
        public bool HasServiceWithIdentity(string identityValue)
        {
            return ExecuteWithExceptionHandler(() =>
            {
                // The value is bound as a parameter, so it is compared as text exactly as given.
                const string query = "SELECT count(*) FROM SERVICE_PARAMS WHERE page_param_name = 'ServiceIdentity' and varchar_value = @identity_value";

                using (var command = new SQLiteCommand(query, Connection))
                {
                    // A null identity is sent as an empty string, so the parameter always has a
                    // value. That empty string is then compared like any other value.
                    command.Parameters.AddWithValue("@identity_value", identityValue ?? string.Empty);
                    // COUNT(*) always yields one scalar row. The result is true only for a count
                    // of 1 or more.
                    return command.ExecuteScalar().SafeObjValue<int>() > 0;
                }
            });
        }

        #region Виджеты

        /// <summary>
        /// Возвращает информацию о сервисе по его идентификационному номеру
        /// </summary>
        /// <param name="serviceId">Идентификационный номер сервиса</param>
        public ServiceInfo GetServiceInfo(int serviceId)
        {
            // The whole load, including the commission step, runs inside
            // ExecuteWithExceptionHandler. Callers therefore get whatever that wrapper returns on
            // a database error, not a raw exception from this code.
            return ExecuteWithExceptionHandler(() =>
            {
                ServiceInfo result = null;
                // The three MAX(CASE ...) columns pivot the LANGUAGES_DICTONARY rows into one row:
                // lang_id 1 fills ua_value, 2 fills ru_value and 3 fills en_value. Because the
                // query aggregates without GROUP BY, SQLite returns exactly one row even when no
                // service matches, and serv_id is NULL in that row. SERVICE_GROUPS, PROVIDERS and
                // CURRENCIES are inner joins, so a service missing any of them is treated as not
                // found. The category and language joins are LEFT, so they are optional.
                using (var command = new SQLiteCommand(
                    @"SELECT SERVICES.serv_id, 
       SERVICES.serv_name, 
	   SERVICES.serv_descr, 
	   SERVICES.pay_min, 
	   SERVICES.pay_max, 
	   SERVICES.online_validation, 
	   SERVICES.first_bill, 
	   SERVICES.activated, 
	   SERVICES.group_priority, 
	   SERVICES.main_priority, 
	   SERVICES.position, 
	   SERVICE_GROUPS.group_name, 
	   SERVICE_GROUPS.group_descr, 
	   SERVICE_GROUPS.details_for_checking_duplicates, 
	   PROVIDERS.prov_name, 
	   PROVIDERS.prov_descr, 
	   CURRENCIES.currency_name, 
	   CURRENCIES.currency_short_name, 
	   SERVICES.currency_id, 
	   SERVICES.group_id, 
	   SERVICES.prov_id, 
	   SERVICES.search_keys,
       SERVICES.button_id,
       SERVICES.integrity_data,
       SERVICES.allow_partial_pay,
       SERVICES.pay_max_verified,
       SERVICES.verification_allowed,
       SERVICES.need_phone_confirmation,
       SERVICES.max_non_identified_sum,
       SERVICES.allow_duplicates_payments,
       SERVICES.validation_timeout,
       SERVICE_CATEGORIES.service_category_id,
       SERVICE_CATEGORIES.service_category_name,
       SERVICE_CATEGORIES.common_service_category_id,
       SERVICE_CATEGORIES.fm_payments_count,
       SERVICES.nfc_priority,
       SERVICES.is_payout_service,
       SERVICES.is_chewed,
       SERVICES.is_excluded_from_cart,
       SERVICES.lang_dict_id,
       SERVICES.in_technical_brake,
       MAX(CASE WHEN ld.lang_id = 1 THEN ld.value END) AS ua_value,
       MAX(CASE WHEN ld.lang_id = 2 THEN ld.value END) AS ru_value,
       MAX(CASE WHEN ld.lang_id = 3 THEN ld.value END) AS en_value
FROM     SERVICES INNER JOIN
                  SERVICE_GROUPS ON SERVICES.group_id = SERVICE_GROUPS.group_id INNER JOIN
                  PROVIDERS ON SERVICES.prov_id = PROVIDERS.prov_id INNER JOIN
                  CURRENCIES ON SERVICES.currency_id = CURRENCIES.currency_id LEFT JOIN
                  SERVICE_CATEGORIES ON SERVICES.service_category_id = SERVICE_CATEGORIES.service_category_id
    LEFT JOIN LANGUAGES_DICTONARY ld
    ON ld.lang_dict_id = SERVICES.lang_dict_id
WHERE  (SERVICES.serv_id = @serv_id)", Connection))
                {
                    // The id is bound as a typed Int32 parameter instead of being formatted into
                    // the SQL text.
                    command.Parameters.Add("@serv_id", DbType.Int32);
                    command.Parameters["@serv_id"].Value = serviceId;

                    using (var resultReader = command.ExecuteReader())
                    {
                        // With the aggregate above, HasRows and Read are true even for an unknown
                        // id. The real existence test is the serv_id check that follows.
                        if (resultReader.HasRows)
                        {
                            if (resultReader.Read())
                            {
                                // A null serv_id here means the aggregate row came from no match,
                                // or from a service missing one of the inner-joined tables. In
                                // that case result stays null.
                                var servId = resultReader.SafeValue<int?>("serv_id");
                                if (servId.HasValue)
                                {
                                    // Read before the object is built because it decides whether a
                                    // ServiceCategory is created at all. A null id means the LEFT
                                    // JOIN found no category.
                                    var serviceCategoryId = resultReader.SafeValue<int?>("service_category_id");

                                    // ServiceID is taken from the serviceId argument, not from the
                                    // column. Nullable flags get fixed defaults: AllowPartialPay,
                                    // NeedPhoneConfirmation, IsPayoutService and IsChewed fall
                                    // back to false, while AllowDuplicatesPayments falls back to
                                    // true. IsExcludedFromCart and InTechnicalBrake stay nullable.
                                    // ServiceGroups comes from GetServicesGroupsForService, which
                                    // runs while this reader is still open on the same Connection.
                                    result = new ServiceInfo
                                    {
                                        Service = new Service
                                        {
                                            ServiceID = serviceId,
                                            ServiceName = resultReader.SafeValue<string>("serv_name"),
                                            ServiceDescription = resultReader.SafeValue<string>("serv_descr"),
                                            PayMin = resultReader.SafeValue<decimal?>("pay_min"),
                                            PayMax = resultReader.SafeValue<decimal?>("pay_max"),
                                            OnlineValidation = resultReader.SafeValue<bool>("online_validation"),
                                            FirstBill = resultReader.SafeValue<int?>("first_bill"),
                                            Activated = resultReader.SafeValue<bool>("activated"),
                                            IntegrityData = resultReader.SafeValue<bool?>("integrity_data"),
                                            GroupPriority = resultReader.SafeValue<int?>("group_priority"),
                                            MainPriority = resultReader.SafeValue<int>("main_priority"),
                                            Position = resultReader.SafeValue<Position?>("position"),
                                            AllowPartialPay = resultReader.SafeValue<bool?>("allow_partial_pay") ?? false,
                                            Provider =
                                                new Provider
                                                {
                                                    ProviderID = resultReader.SafeValue<int>("prov_id"),
                                                    ProviderName = resultReader.SafeValue<string>("prov_name"),
                                                    ProviderDescription = resultReader.SafeValue<string>("prov_descr"),
                                                },

                                            SearchKeys = resultReader.SafeValue<string>("search_keys"),
                                            ParentButtonId = resultReader.SafeValue<int?>("button_id"),
                                            ServicesGroup =
                                                new ServicesGroup()
                                                {
                                                    GroupID = resultReader.SafeValue<int>("group_id"),
                                                    GroupName =
                                                        resultReader.IsDBNull(resultReader.GetOrdinal("group_name"))
                                                            ? null
                                                            : resultReader.GetString(resultReader.GetOrdinal("group_name")),
                                                    GroupDescription =
                                                        resultReader.IsDBNull(resultReader.GetOrdinal("group_descr"))
                                                            ? null
                                                            : resultReader.GetString(resultReader.GetOrdinal("group_descr")),
                                                    DetailsForCheckingDuplicates =
                                                        resultReader.SafeValue<string>("details_for_checking_duplicates")
                                                },

                                            ServiceGroups = GetServicesGroupsForService(serviceId),

                                            Currency =
                                                new Currency
                                                {
                                                    CurrencyID =
                                                        resultReader.SafeValue<int>("currency_id"),
                                                    CurrencyName =
                                                        resultReader.SafeValue<string>("currency_name"),
                                                    CurrencyShortName =
                                                        resultReader.SafeValue<string>("currency_short_name"),
                                                },
                                            PayMaxVerified = resultReader.SafeValue<decimal?>(
                                                "pay_max_verified"),
                                            VerificationAllowed =
                                                resultReader.SafeValue<bool>("verification_allowed"),
                                            NeedPhoneConfirmation = resultReader.SafeValue<bool?>(
                                                "need_phone_confirmation") ?? false,
                                            AllowDuplicatesPayments =
                                                resultReader.SafeValue<bool?>("allow_duplicates_payments") ?? true,
                                            ValidationTimeout = resultReader.SafeValue<int?>("validation_timeout"),
                                            ServiceCategory =
                                            (serviceCategoryId == null
                                                ? null
                                                : new ServiceCategory
                                                {
                                                    ServiceCategoryId = serviceCategoryId.Value,
                                                    ServiceCategoryName = resultReader.SafeValue<string>("service_category_name"),
                                                    CommonServiceCategoryId = resultReader.SafeValue<int?>("common_service_category_id"),
                                                    FMPaymentsCount = resultReader.SafeValue<int?>("fm_payments_count")
                                                }),
                                            NfcPriority = resultReader.SafeValue<int?>("nfc_priority"),
                                            IsPayoutService = resultReader.SafeValue<bool?>("is_payout_service") ?? false,
                                            IsChewed = resultReader.SafeValue<bool?>("is_chewed") ?? false,
                                            IsExcludedFromCart = resultReader.SafeValue<bool?>("is_excluded_from_cart"),
                                            InTechnicalBrake = resultReader.SafeValue<bool?>("in_technical_brake")
                                        }
                                    };
                                    // Localized names are attached only when the service points at
                                    // a language dictionary. Any of the three values can still be
                                    // null if that language has no row.
                                    var languageDictId = resultReader.SafeValue<int?>("lang_dict_id");
                                    if (languageDictId != null)
                                    {
                                        result.Service.ServiceLanguage = new ServiceLanguageDictionaryParam()
                                        {
                                            LanguageId = languageDictId.Value,
                                            UaLanguage = resultReader.SafeValue<string>("ua_value"),
                                            RuLanguage = resultReader.SafeValue<string>("ru_value"),
                                            EnLanguage = resultReader.SafeValue<string>("en_value"),
                                        };
                                    }
                                }
                            }
                        }
                    }
                }

                // Called after the reader and command are disposed. It also runs when result is
                // null, so an unknown id still passes through LoadPayCommissions before null is
                // returned.
                LoadPayCommissions(result);

                return result;
            });

        }

        /// <summary>
        /// Возвращает список краткой информации(краткой информации, доступной в памяти терминала. Не будет загружен список комиссий и т.д.) о сервисах
        /// </summary>
        /// <param name="buttonID">Идентификационный номер кнопки</param>
        /// <param name="filterInvisible">логический признак необходимости фильтрации невидимых виджетов</param>
        public List<ServiceInfo> GetBriefServiceInfoList(int buttonID, bool filterInvisible = true)
        {
            // Unlike GetServiceInfo, each entry carries only ServiceID and Activated. No joins,
            // commissions or groups are loaded.
            return ExecuteWithExceptionHandler(() =>
            {
                var resultList = new List<ServiceInfo>();
                var serviceFiltering = string.Empty;
                // The value -1 switches from "services under one button" to "all services with
                // integrity_data != 0". For any other value, the button filter applies.
                if (buttonID != -1)
                {
                    serviceFiltering = "WHERE button_id = @button_id";
                    if (filterInvisible)
                    {
                        // The filter is built as SQL text from the Position.Invisible flag by
                        // HasNoFlag. For example, buttonID = 5 with filterInvisible gives "WHERE
                        // button_id = @button_id and <flag test> and group_priority!=-2".
                        serviceFiltering += " and "
                                         + HasNoFlag("position", Position.Invisible);
                        // Rows with group_priority -2 are also excluded, but only when invisible
                        // services are being filtered.
                        serviceFiltering += " and group_priority!=-2";
                    }
                }
                else
                {
                    // For -1 the filterInvisible argument is ignored, and no parameter is added
                    // below.
                    serviceFiltering = "WHERE integrity_data != 0";
                }

                var query =
                    $@"SELECT serv_id, activated 
FROM   SERVICES 
{serviceFiltering}";

                // Errors are logged here and then rethrown, so they also reach
                // ExecuteWithExceptionHandler.
                try
                {
                    using (var command = new SQLiteCommand(query, Connection))
                    {
                        // @button_id exists in the SQL only when buttonID is not -1, so it is
                        // bound under the same condition.
                        if (buttonID != -1)
                        {
                            command.Parameters.AddWithValue("@button_id", buttonID);
                        }

                        using (var resultReader = command.ExecuteReader())
                        {
                            if (resultReader.HasRows)
                            {
                                while (resultReader.Read())
                                {
                                    var serviceActivationInfo = new ServiceInfo()
                                    {
                                        Service = new Service()
                                        {
                                            ServiceID = resultReader.SafeValue<int>("serv_id"),
                                            Activated = resultReader.SafeValue<bool>("activated")
                                        }
                                    };
                                    resultList.Add(serviceActivationInfo);
                                }

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the message and exception are logged; throw keeps the original stack
                    // trace.
                    Logger.Error(ex.Message, ex);
                    throw;
                }
                return resultList;
            });
        }

        /// <summary>
        /// Возвращает список краткой информации(краткой информации, доступной в памяти терминала. Не будет загружен список комиссий и т.д.) о сервисах
        /// </summary>
        /// <param name="services">Перечень сервисов</param>
        public List<ServiceInfo> GetBriefServicesList(IEnumerable<int> services)
        {
            // A null sequence gives an empty list without touching the database. This method does
            // not use ExecuteWithExceptionHandler, so query errors go straight to the caller.
            if (services == null)
            {
                return new List<ServiceInfo>();
            }

            // The ids are joined with commas and placed directly in the IN (...) list. For
            // example, [12, 40, 7] becomes "s.serv_id in (12,40,7)". The results follow database
            // order, not input order.
            var servicesIdsString = EnumerableExtensions.AggregatedStringWithSeparator(services, ",");
            var query = string.Format(
                                         @"SELECT 	s.serv_id, 
                          		    s.activated
                          FROM  	SERVICES s  
                          WHERE	    s.serv_id in ({0})",
                                         servicesIdsString);

            // Rows are collected as SealedData.ServiceDefinition values, not ServiceInfo, because
            // ServiceDefinitionsToServicesList does the final conversion.
            var restrictedServices = new List<SealedData.ServiceDefinition>();
            // Stays empty here; it is passed to the conversion as is.
            var customServices = new HashSet<int>();

            using (var command = new SQLiteCommand(query, Connection))
            {
                using (var resultReader = command.ExecuteReader())
                {
                    if (resultReader.HasRows)
                    {
                        while (resultReader.Read())
                        {
                            // activated is read as an int, and any positive value counts as
                            // active. For example, 1 gives true and 0 gives false.
                            var serviceActivationInfo = new SealedData.ServiceDefinition()
                            {
                                Id = resultReader.SafeValue<int>("serv_id"),
                                IsActive = resultReader.SafeValue<int>("activated") > 0,
                            };
                            restrictedServices.Add(serviceActivationInfo);
                        }
                    }

                }
            }

            // The conversion gets the collected definitions, the empty custom set, 0 and four
            // false flags. Whatever that method returns is passed back unchanged.
            var result = ServiceDefinitionsToServicesList(
                                                          restrictedServices,
                                                          customServices,
                                                          0,
                                                          false,
                                                          false,
                                                          false,
                                                          false
                                                         );
            return result;
        }

        #endregion
    }
}
