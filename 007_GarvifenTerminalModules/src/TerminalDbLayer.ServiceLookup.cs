/*
 * Looks up service buttons and services in the terminal's SQLite database for the kiosk screens.
 * It walks the button tree up to the roots and down to descendants, loads button details with
 * their translations and images, picks the services set for named page slots, and finds a service
 * from an identity string, a card BIN or an id with a required EntryPage. Each query runs on its
 * own SQLiteCommand over the shared Connection, and a found serv_id becomes a ServiceInfo through
 * GetServiceInfo. Several results are kept in ServicesCacheManager under keys built from the
 * method name and its arguments. Card lookups that find nothing fall back to
 * GetDefaultCardReplenishmentService, and the IBAN lookup to GetUniversalPaymentService.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using Interfaces;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.Repository;
using log4net;
using Garvifen.BusinessObjects.Media;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Garvifen.Terminal.Modules.Helper;
using Utilities.ExtensionHelpers;


namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer : IDBServerAddressManager, IDBAuthorizeManager, IDbAdManager, IDBBillsManager,
        IDBButtonsManager, IDBCashSnapshotManager, IDBServiceCardManager, IDBCassetteManager, IDBCertificates,
        IDBKioskDeviceManager, IDBDetailsManager, IDBEventManager, IExecuteQuery, IDBKioskData, IDBKioskLockManager,
        IDBLanguageManager, IDBPaymentMethodManager, IDBLogsManager, IDBMultimediaManager, IDBPaymentContext,
        IDBPaymentManager, IDBAdvertisementManager, IDBDispenserManager, IDBPayoutManager, IDBRequestCacheManager,
        IRestoreDatabasePassword, IDBServiceManager, IDBStatisticManager, IDBSurveyManager, IDBTerminalEvaluations,
        IDBToDos, IDBTrafficManager, IDBUiResourcesManager, IDBUserManager, ITerminalDbLayer, IDBManager, IInitializable,
        IDBTerminalDataProvider, IDBKioskEventManager, IDBSettingsConfig
    {
        /// <summary>
        /// Возвращает перечень Id кнопок, включая переданную и корневые.
        /// </summary>
        /// <param name="buttonId">Id кнопки</param>
        public IEnumerable<int> GetButtonIdsLevelsUp(int buttonId)
        {
            // Stays empty, and is returned as an empty list, when no SERVICES_BUTTONS row has the
            // given id.
            var resultList = new List<int>();
            try
            {
                // The seed row is the button itself, and each recursive step adds the row whose
                // button_id equals the previous row's parent_button_id. Example: 12 has parent 4,
                // and 4 has parent NULL, so the result is 12 and 4; the join finds no row for
                // NULL, which ends the recursion. UNION ALL keeps repeated rows, so the parent
                // chain must end at a root and must not loop back. There is no ORDER BY, so rows
                // come in the order SQLite produces them.
                const string query = @"WITH RECURSIVE buttons AS (
                        SELECT
                            button_id,
                            parent_button_id
                        FROM SERVICES_BUTTONS
                        WHERE button_id = @button_id
                        UNION ALL
                            SELECT 
                                child.button_id,
                                child.parent_button_id
                            FROM SERVICES_BUTTONS child
                            JOIN buttons g
                              ON child.button_id = g.parent_button_id
                        )
                    SELECT button_id
                    FROM buttons";
                using (var com = new SQLiteCommand(query, Connection))
                {
                    // The id is bound as a parameter rather than placed into the SQL text.
                    com.Parameters.AddWithValue("@button_id", buttonId);
                    using (var reader = com.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // Rows whose button_id reads as null are skipped rather than added
                                // as zero.
                                var id = DbValueHelper.SafeValue<int?>(reader, "button_id");
                                if (id != null)
                                {
                                    resultList.Add(id.Value);
                                }
                            }
                        }
                    }
                }
                return resultList;
            }
            catch (Exception ex)
            {
                // Logs the message and the exception, then rethrows with the original stack, so
                // callers still see the failure.
                Logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Возвращает информацию по кнопкам
        /// </summary>
        /// <param name="buttons"></param>
        /// <returns></returns>
        public List<ButtonInfo> GetButtonInfos(int[] buttons)
        {
            try
            {
                // _locker is held for the whole body, including the GetMultimedia and
                // GetMultimedias calls made below.
                lock (_locker)
                {
                    // An empty array returns null, not an empty list, so callers must check for
                    // null. A null array makes Any throw, and that exception is logged and
                    // rethrown by the catch below.
                    if (!buttons.Any())
                    {
                        return null;
                    }
                    // The ids are ints, so joining them with commas gives plain numeric text for
                    // the IN list, e.g. [3, 7, 9] gives "3,7,9".
                    var buttonsParams = buttons.AggregatedStringWithSeparator(",");
                    // The LEFT JOIN gives one row per translation, and GROUP BY button_id folds
                    // them back into a single row per button. Each MAX(CASE ...) picks the value
                    // for lang_id 1, 2 or 3 into ua_value, ru_value or en_value, and it stays NULL
                    // when that translation is missing. activated_count counts the button's
                    // services that have activated = 1. Only ids that exist in SERVICES_BUTTONS
                    // come back, and their order does not follow the input array.
                    var query = @"SELECT SERVICES_BUTTONS.[button_id],
        SERVICES_BUTTONS.[group_id],
        SERVICES_BUTTONS.[name], 
	    SERVICES_BUTTONS.type_id,
		(SELECT
			count(1)
		FROM
			SERVICES s
		WHERE
			s.[button_id] = SERVICES_BUTTONS.[button_id]
			and  s.[activated] = 1) activated_count,
	    SERVICES_BUTTONS.[activated], 
	    SERVICES_BUTTONS.[univarsal_image],
	   SERVICES_BUTTONS.[top_button_image], SERVICES_BUTTONS.[lang_dict_id], MAX(CASE WHEN ld.lang_id = 1 THEN ld.value END) AS ua_value, MAX(CASE WHEN ld.lang_id = 2 THEN ld.value END) AS ru_value, MAX(CASE WHEN ld.lang_id = 3 THEN ld.value END) AS en_value FROM 
   SERVICES_BUTTONS
LEFT JOIN LANGUAGES_DICTONARY ld
   ON ld.lang_dict_id = SERVICES_BUTTONS.lang_dict_id WHERE 
   (SERVICES_BUTTONS.[button_id] in ("+ buttonsParams + ")) GROUP BY SERVICES_BUTTONS.[button_id]";
                    // Capacity is the requested count; fewer entries are added when some ids have
                    // no row.
                    var buttonInfoS = new List<ButtonInfo>(buttons.Count());

                    using (var com = new SQLiteCommand(query, Connection))
                    {
                        using (var reader = com.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    var button = DbValueHelper.SafeValue<int?>(reader, "button_id");
                                    if (button != null)
                                    {
                                        var universalImageId = DbValueHelper.SafeValue<int?>(reader, "univarsal_image");
                                        var topButtonImageId = DbValueHelper.SafeValue<int?>(reader, "top_button_image");

                                        // Activated is true when at least one linked service is
                                        // activated, so the button's own activated column is read
                                        // by the query but not used here. UniversalImage holds
                                        // only the id for now and is filled in as a batch below.
                                        // TopButtonImage is loaded one button at a time with
                                        // GetMultimedia.
                                        var buttonInfo = new ButtonInfo
                                        {
                                            ID = DbValueHelper.SafeValue<int>(reader, "button_id"),
                                            GroupId = DbValueHelper.SafeValue<int>(reader, "group_id"),
                                            Name = DbValueHelper.SafeValue<string>(reader, "name"),
                                            Activated = DbValueHelper.SafeValue<int>(reader, "activated_count") != 0,
                                            TypeID = DbValueHelper.SafeValue<int>(reader, "type_id"),
                                            UniversalImage = universalImageId != null ? new Multimedia {MultimediaId = universalImageId.Value} : null,
                                            TopButtonImage = topButtonImageId != null ? GetMultimedia(topButtonImageId.Value) : null
                                        };
                                        // Language is set only when the button has a dictionary
                                        // id; otherwise it stays unset, even if translations
                                        // exist.
                                        var languageDictionaryId = DbValueHelper.SafeValue<int?>(reader, "lang_dict_id");
                                        if (languageDictionaryId != null)
                                        {
                                            buttonInfo.Language = new ServiceLanguageDictionaryParam
                                            {
                                                LanguageId = languageDictionaryId.Value,
                                                UaLanguage = DbValueHelper.SafeValue<string>(reader, "ua_value"),
                                                RuLanguage = DbValueHelper.SafeValue<string>(reader, "ru_value"),
                                                EnLanguage = DbValueHelper.SafeValue<string>(reader, "en_value")
                                            };
                                        }
                                        buttonInfoS.Add(buttonInfo);
                                    }
                                }
                            }
                        }
                    }

                    // Gathers the distinct universal image ids so GetMultimedias loads each one
                    // once. For example, three buttons sharing image 40 give the list [40].
                    var universalImageIds = new List<int>();
                    foreach (var buttonInfo in buttonInfoS)
                    {
                        if (buttonInfo.UniversalImage != null && !universalImageIds.Contains((int) buttonInfo.UniversalImage.MultimediaId))
                        {
                            universalImageIds.Add((int) buttonInfo.UniversalImage.MultimediaId);
                        }
                    }
                    var multimedias = GetMultimedias(universalImageIds.ToArray());
                    foreach (var buttonInfo in buttonInfoS)
                    {
                        if (buttonInfo.UniversalImage != null)
                        {
                            // Replaces each id-only placeholder with the loaded Multimedia, found
                            // by its id in the result of GetMultimedias.
                            buttonInfo.UniversalImage = multimedias.SafeValue((int) buttonInfo.UniversalImage.MultimediaId);
                        }
                    }
                    return buttonInfoS;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Возвращает сервис для верхних кнопок
        /// </summary>
        /// <param name="payMethodId">Id метода оплаты. Если 0 - в общем сего берутся, иначе фиьтрация будет по существованию метода оплаты</param>       
        /// <param name="includePayoutService">Включать выплату придача сдачи</param>
        /// <param name="isCart">Отбирать ли только сервисы которые входят в корзину</param>
        public  IEnumerable<ServiceInfo> GetServicesForTopButtons(int payMethodId = 0, bool includePayoutService = false, bool isCart = false)
        {
            // The cache key carries all three arguments, so each combination is cached separately.
            // The list always has two entries, the first and second top-button slots, and either
            // entry is null when no service is set for that slot.
            return ServicesCacheManager.GetCache($"{MethodBase.GetCurrentMethod().Name}({payMethodId}, {includePayoutService}, {isCart})",
                () =>
                {
                    // FirstOrDefault forces the query to run inside the cache factory, so the
                    // cached list holds finished ServiceInfo objects or nulls.
                    return new List<ServiceInfo>
                    {
                        GetServicesByPageParamName(new List<string>{ "FirstTopButton" }, payMethodId: payMethodId, includePayoutService: includePayoutService, isCart: isCart).FirstOrDefault(),
                        GetServicesByPageParamName(new List<string>{ "SecondTopButton" }, payMethodId: payMethodId, includePayoutService: includePayoutService, isCart: isCart).FirstOrDefault()
                    };
                }, 720);
        }

        /// <summary>
        /// Возвращает сервис для главной групповой кнопки, выполняя все проверки, связанные с этим
        /// </summary>
        /// <param name="enablePayoutService">Включена ли услуга придача сдачи</param>
        /// <param name="payMethodId">Id метода оплаты, который не учитывается при проверке доступности</param>
        public ServiceInfo GetServiceForGroupButton(bool enablePayoutService, int payMethodId = 0)
        {
            // The factory always queries with payMethodId 0 and payout services included. The
            // arguments only split the cache key; they are applied in the checks after this call.
            var service = ServicesCacheManager.GetCache($"{MethodBase.GetCurrentMethod().Name}({enablePayoutService}, {payMethodId})", 
                () =>
                {
                    // "MainBigService" is the SERVICE_PARAMS page_param_name that marks the
                    // service for the main group button.
                    var services = GetServicesByPageParamName(new List<string>{ "MainBigService" }, payMethodId: 0, includePayoutService: true);
                    if (services == null)
                    {
                        return null;
                    }
                    return services.FirstOrDefault();
                }, 720);

            // A missing slot, or an entry that stands for a top button with no Service, is
            // returned as is, without the enable checks.
            if (service?.Service == null)
            {
                return service;
            }
            // A payout service is disabled when the payout option is off, before commissions are
            // looked at.
            if (service.Service.IsPayoutService && !enablePayoutService)
            {
                service.IsEnabled = false;
                return service;
            }

            // Commissions come from the in-memory ServiceDictionary, keyed by service id.
            var commissions = ServiceDictionary.ServicesCommissions.SafeValue(service.ID);
            var posType = PaymentMethodTypesIdExtensions.GetId(PaymentMethodTypes.Pos);
            // The kiosk's configured POS payment method; 0 when the property has no value.
            var posPayMethod = GetKioskProperty(KioskPropertyKeys.PosMethodPayment).GetValueOrDefault<int>(0);
            // Enabled needs three things. Commissions must exist. After dropping every POS-type
            // method except the configured one, at least one method must remain that differs from
            // payMethodId. The service must not be in technical break. Example: methods 3 (cash),
            // 7 and 8 (both POS), configured POS 7, payMethodId 3. Method 8 is dropped, which
            // leaves 3 and 7; 7 differs from 3, so the service is enabled. With only 3 and 8 the
            // remainder is just 3, so it is disabled.
            service.IsEnabled = commissions != null &&
                                commissions.Where(x => x.PaymentMethod.PayMethodType() != posType || x.PaymentMethod == posPayMethod)
                                    .Any(x => x.PaymentMethod != payMethodId) &&
                                (service.Service.InTechnicalBrake.GetValueOrDefault() == false);
            return service;
        }

        /// <summary>
        /// Возвращает сервисы, пользуясь идентификаторами страниц (имен параметров)
        /// </summary>
        /// <param name="paramNames">Имена параметров (идентификаторы страниц)</param>
        /// <param name="selectButtonIdIfServiceEntryPageIsNot">если у найденного сервиса EntryPage не "MobileSearch/MobileSearch", то использовать ButtonId найденного сервиса</param>
        /// <param name="payMethodId">Id метода оплаты. Если 0 - в общем сего берутся, иначе фиьтрация будет по существованию метода оплаты</param>
        /// <param name="includePayoutService">Включать выплату придача сдачи</param>
        /// <param name="isCart">Отбирать ли только сервисы которые входят в корзину</param>
        public IEnumerable<ServiceInfo> GetServicesByPageParamName(List<string> paramNames, List<string> selectButtonIdIfServiceEntryPageIsNot = null, int payMethodId = 0, bool includePayoutService = false, bool isCart = false)
        {
            return this.ExecuteWithExceptionHandler(() =>
            {
                // With no list given, only the "MobileSearch/MobileSearch" entry page keeps the
                // service row instead of its button.
                selectButtonIdIfServiceEntryPageIsNot ??= new List<string>{ "MobileSearch/MobileSearch" };
                // One numbered placeholder per value, e.g. two entry pages give
                // "@entry_page0,@entry_page1". The values are bound below in the same order.
                var entryPageParams = selectButtonIdIfServiceEntryPageIsNot.Select((x, i) => $"@entry_page{i}").ToList();
                var paramNameParams = paramNames.Select((x, i) => $"@param_name{i}").ToList();
                // sp is the requested page-param row, and it must have a non-empty value. sp2 is
                // the service's EntryPage row; because the join is inner, services without an
                // EntryPage param are left out. button_id is returned only when the EntryPage is
                // not in the given list. payMethodId is an int placed straight into the text and
                // requires a matching commission. Without includePayoutService, the condition
                // is_payout_service != 1 also drops rows where that column is NULL, since a
                // comparison with NULL is not true. isCart keeps rows where is_excluded_from_cart
                // is NULL or not 1.
                var query = $@"SELECT s.serv_id, 
                           (CASE WHEN sp2.varchar_value NOT IN ({entryPageParams.AggregatedStringWithSeparator(",")})
                               THEN s.button_id 
                               ELSE NULL 
                               END) AS button_id 
                           FROM SERVICE_PARAMS sp
                           JOIN SERVICES s ON s.serv_id = sp.serv_id 
                           JOIN SERVICE_PARAMS sp2 ON sp2.serv_id = sp.serv_id AND sp2.page_param_name = 'EntryPage'
                           WHERE sp.page_param_name IN ({paramNameParams.AggregatedStringWithSeparator(",")}) AND (sp.varchar_value IS NOT NULL AND sp.varchar_value != '')
                           {(payMethodId != 0 ? $"AND EXISTS (SELECT com.serv_id FROM COMMISSIONS_EX com WHERE com.serv_id=s.serv_id AND com.pay_method_id = {payMethodId} LIMIT 1)" : string.Empty)} 
                           {(includePayoutService ? string.Empty : "AND s.is_payout_service != 1")}
                           {(isCart ? "AND (s.is_excluded_from_cart IS NULL OR s.is_excluded_from_cart != 1)" : string.Empty)}";

                var services = new Dictionary<int, int?>();
                using (var com = new SQLiteCommand(query, Connection))
                {
                    for (var i = 0; i < entryPageParams.Count; i++)
                    {
                        // A null list entry is bound as an empty string.
                        com.Parameters.AddWithValue(entryPageParams[i], selectButtonIdIfServiceEntryPageIsNot[i] ?? string.Empty);
                    }
                    for (var i = 0; i < paramNameParams.Count; i++)
                    {
                        com.Parameters.AddWithValue(paramNameParams[i], paramNames[i] ?? string.Empty);
                    }
                    using (var reader = com.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var servId = DbValueHelper.SafeValue<int?>(reader, "serv_id");
                                var buttonId = DbValueHelper.SafeValue<int?>(reader, "button_id");
                                if (servId != null)
                                {
                                    // Dictionary.Add throws on a repeated serv_id, so each service
                                    // may match at most one row, which means one matching param
                                    // name and one EntryPage row.
                                    services.Add(servId.Value, buttonId);
                                }
                            }
                        }
                    }
                }

                // services is created above and never reassigned, so this branch is not reached;
                // an empty dictionary gives an empty sequence.
                if (services == null)
                {
                    return null;
                }

                // The projection is deferred: GetTopButtonForButton and GetServiceInfo run when
                // the caller enumerates the result, not inside this call.
                return services.Select(x =>
                {
                    if (x.Value != null)
                    {
                        // If a button id was returned and a top button exists for it, the entry
                        // carries only ButtonInfo and no Service.
                        var topButton = GetTopButtonForButton(x.Value.Value);
                        if (topButton != null)
                        {
                            return new ServiceInfo {ButtonInfo = topButton};
                        }
                    }
                    // Otherwise, with no button id or no top button, the full service is loaded by
                    // its id.
                    return GetServiceInfo(x.Key);
                });
            });
        }

        /// <summary>
        /// Возвращает сервис по заданному идентификатору (Serivice Identity)
        /// </summary>
        /// <param name="identityValue">Идентификатор сервиса</param>
        public ServiceInfo ServiceByIdentity(string identityValue)
        {
            // Matches the ServiceIdentity param value exactly.
            var query = "SELECT serv_id FROM SERVICE_PARAMS WHERE page_param_name = 'ServiceIdentity' " +
                        "and varchar_value = @identity_value";
            int? servId;
            using (var com = new SQLiteCommand(query, Connection))
            {
                // A null identity is bound as an empty string, so it matches only rows whose
                // stored value is empty.
                com.Parameters.AddWithValue("@identity_value", identityValue ?? string.Empty);
                using (var reader = com.ExecuteReader())
                {
                    servId = null;
                    if (reader.HasRows)
                    {
                        // Only the first row is read; with several matches and no ORDER BY, which
                        // row comes first is up to SQLite.
                        reader.Read();
                        servId = DbValueHelper.SafeValue<int?>(reader, "serv_id");
                    }
                }
            }

            if (servId == null)
            {
                return null;
            }

            // Unlike the lookups wrapped in ExecuteWithExceptionHandler, exceptions from this
            // method and from GetServiceInfo reach the caller directly.
            return GetServiceInfo(servId.Value);
        }

        /// <summary>
        /// Возвращает сервис по BIN карты
        /// </summary>
        /// <param name="bin">BIN кредитной карты</param>
        /// <param name="withoutPayMethod">Тип метода, который не нужен</param>
        public ServiceInfo ServiceByCardBIN(string bin, int withoutPayMethod = 0)
        {
            return this.ExecuteWithExceptionHandler(() =>
            {
                // The inner join on sp1 keeps only services that have a
                // CashToCardAdditionalService row whose value is NULL. The commission join needs
                // at least one commission row, one with a pay method other than withoutPayMethod
                // when that value is non-zero. The BIN is found by substring match, so "4149"
                // matches a stored "5168,41491,7" because the text contains it, not because it is
                // a prefix.
                var query = $@"SELECT sp.serv_id FROM SERVICE_PARAMS sp 
                              JOIN SERVICE_PARAMS sp1 
                              ON sp1.serv_id = sp.serv_id AND sp1.page_param_name = 'CashToCardAdditionalService' AND sp1.varchar_value IS NULL 
                              JOIN COMMISSIONS_EX com ON com.serv_id = sp.serv_id {(withoutPayMethod != 0
                        ? $"AND com.pay_method_id <> {withoutPayMethod}"
                        : string.Empty)}
                              WHERE sp.page_param_name = 'CardBINs' and sp.varchar_value like '%' || @bin || '%'";
                int? servId;
                using (var com = new SQLiteCommand(query, Connection))
                {
                    // A null or empty bin becomes '%%', which matches any non-null CardBINs value,
                    // so the first qualifying service is returned.
                    com.Parameters.AddWithValue("@bin", bin ?? string.Empty);
                    using (var reader = com.ExecuteReader())
                    {
                        servId = null;
                        if (reader.HasRows)
                        {
                            reader.Read();
                            servId = DbValueHelper.SafeValue<int?>(reader, "serv_id");
                        }
                    }
                }

                if (servId == null)
                {
                    // When no service matches, the default card replenishment service is returned,
                    // filtered by the same withoutPayMethod.
                    return GetDefaultCardReplenishmentService(withoutPayMethod);
                }

                return GetServiceInfo(servId.Value);
            });
        }
        /// <summary>
        /// Возвращает сервис по заданной для него маске BIN-адреса карты
        /// </summary>
        /// <param name="cardNumber">Номер карты</param>
        /// <param name="withoutPayMethod">Метод платежа, если равен нулю -- будет проигнорирован</param>
        public ServiceInfo ServiceByCardNumberBIN(string cardNumber, int withoutPayMethod = 0)
        {
            return this.ExecuteWithExceptionHandler(() =>
            {
                string serviceSearchPriorityModeViaNfc;

                // ServiceSearchPriorityModeViaNfc picks the extra ORDER BY terms that break ties
                // between services whose matching BIN has the same length. Any value other than 1,
                // 2 or 3 adds no terms.
                switch (ServiceSearchPriorityModeViaNfc)
                {
                    //Комиссия
                    case 1:
                        // Orders by the commission of the first COMMISSIONS_EX row for a method of
                        // payment method type 1 that applies at the service's pay_min: comm_rate ×
                        // pay_min + comm_sum, raised to comm_min when it is lower. Example: rate
                        // 0.01, pay_min 100, sum 2 and min 5 give 1 + 2 = 3, which is below 5, so
                        // the commission is 5. Lower commissions come first. When comm_min is
                        // NULL, the comparison is not true, so the computed value is used.
                        serviceSearchPriorityModeViaNfc = @",(SELECT CASE WHEN (IFNULL(ce1.comm_rate, 0) * serv.pay_min) + IFNULL(ce1.comm_sum, 0) < ce1.comm_min
                                        THEN ce1.comm_min 
                                        ELSE (IFNULL(ce1.comm_rate, 0) * serv.pay_min) + IFNULL(ce1.comm_sum, 0)
                                        END
                        FROM COMMISSIONS_EX ce1 
                        JOIN PAYMENT_METHOD_TYPES AS pmt ON pmt.pay_method_type_id = 1
                        WHERE ce1.serv_id = s.serv_id AND ce1.pay_method_id = pmt.pay_method_id AND IFNULL(ce1.amount_from, serv.pay_min) <= serv.pay_min
                                    LIMIT 1) ASC";
                        break;
                    //Конфиг (NFC Priority)
                    case 2:
                        // A higher nfc_priority comes first, and NULL counts as 0.
                        serviceSearchPriorityModeViaNfc = ", IFNULL(serv.nfc_priority , 0) DESC";
                        break;
                    //Сначала по конфигу, а затем, при одинаковом значении конфига - по комиссии
                    case 3:
                        // nfc_priority comes first; among services with equal priority, the
                        // commission ordering of mode 1 applies.
                        serviceSearchPriorityModeViaNfc = @", IFNULL(serv.nfc_priority , 0) DESC 
                    , (SELECT CASE WHEN (IFNULL(ce1.comm_rate, 0) * serv.pay_min) + IFNULL(ce1.comm_sum, 0) < ce1.comm_min
                                        THEN ce1.comm_min 
                                        ELSE (IFNULL(ce1.comm_rate, 0) * serv.pay_min) + IFNULL(ce1.comm_sum, 0)
                                        END
                        FROM COMMISSIONS_EX ce1 
                        JOIN PAYMENT_METHOD_TYPES AS pmt ON pmt.pay_method_type_id = 1
                        WHERE ce1.serv_id = s.serv_id AND ce1.pay_method_id = pmt.pay_method_id AND IFNULL(ce1.amount_from, serv.pay_min) <= serv.pay_min
                                    LIMIT 1) ASC";
                        break;
                    default:
                        serviceSearchPriorityModeViaNfc = string.Empty;
                        break;
                }
                // The recursive CTE splits each CardBINs list into one row per BIN. A comma is
                // appended first, and each step takes the text before the first comma as bin and
                // keeps the rest. Example: "4149,5168" becomes "4149,5168,", then gives bin "4149"
                // with "5168," left over, then bin "5168" with "" left over, where the recursion
                // stops. The seed row has bin '' and is dropped by s.bin != ''. A BIN matches when
                // the card number starts with it, and the HasNoFlag condition excludes services
                // with the hidden position flag. ORDER BY length(s.bin) DESC makes the longest
                // matching prefix win; for example, BINs "4" and "4149" both match 41491234…, and
                // "4149" is chosen.
                var query = $@"WITH RECURSIVE split(serv_id, bin, varchar_value) AS (
                                SELECT sp.serv_id, '', sp.varchar_value||',' FROM SERVICE_PARAMS sp 
                                JOIN SERVICE_PARAMS sp1 
                                ON sp1.serv_id = sp.serv_id AND sp1.page_param_name = 'CashToCardAdditionalService' AND sp1.varchar_value IS NULL 
                                WHERE sp.page_param_name = 'CardBINs'
                                UNION ALL SELECT
                                serv_id,
                                substr(varchar_value, 0, instr(varchar_value, ',')),
                                substr(varchar_value, instr(varchar_value, ',')+1)
                                FROM split WHERE varchar_value!=''
                            ) 
                            SELECT s.serv_id
                            FROM split s
                            LEFT JOIN SERVICES serv ON serv.serv_id = s.serv_id
                            JOIN COMMISSIONS_EX com ON com.serv_id = serv.serv_id {(withoutPayMethod != 0
                        ? $"AND com.pay_method_id <> {withoutPayMethod}"
                        : string.Empty)}
                            WHERE s.bin!='' AND @card_number LIKE s.bin || '%'
                                  AND {HasNoFlag("serv.position", Position.hidden)}
                            ORDER BY length(s.bin) DESC
                                    {serviceSearchPriorityModeViaNfc}
                            ;";
                int? servId;
                using (var com = new SQLiteCommand(query, Connection))
                {
                    // A null card number is bound as an empty string, which no non-empty BIN
                    // prefix matches, so the lookup falls back to the default service.
                    com.Parameters.AddWithValue("@card_number", cardNumber ?? string.Empty);
                    using (var reader = com.ExecuteReader())
                    {
                        servId = null;
                        if (reader.HasRows)
                        {
                            reader.Read();
                            servId = DbValueHelper.SafeValue<int?>(reader, "serv_id");
                        }
                    }
                }

                if (servId == null)
                {
                    // The same fallback as ServiceByCardBIN, used when no BIN prefix matches.
                    return GetDefaultCardReplenishmentService(withoutPayMethod);
                }

                return GetServiceInfo(servId.Value);
            });
        }

        /// <summary>
        /// Возвращает сервис Универсальной Кредитной карты
        /// </summary>
        /// <param name="serviceId">Id сервиса. Если 0 - в общем сего берутся, иначе фиьтрация будет по id</param>
        /// <param name="withoutPayMethod">Тип метода, который не нужен</param>
        public ServiceInfo UniversalCreditCardService(int serviceId, int withoutPayMethod = 0)
        {
            return this.ExecuteWithExceptionHandler(() =>
            {
                // serviceId 0 or below skips the lookup and goes to the default card replenishment
                // service, as does an id without a CreditCardEntryPage EntryPage or without a
                // qualifying commission.
                return GetServiceByIdAndEntryPage(serviceId, CreditCardEntryPage, withoutPayMethod) ?? GetDefaultCardReplenishmentService(withoutPayMethod);
            });
        }

        /// <summary>
        /// Возвращает сервис Универсальной Iban-карты
        /// </summary>
        /// <param name="serviceId">Id сервиса. Если 0 - в общем сего берутся, иначе фиьтрация будет по id</param>
        /// <param name="withoutPayMethod">Тип метода, который не нужен</param>
        public ServiceInfo UniversalIbanService(int serviceId, int withoutPayMethod = 0)
        {
            return this.ExecuteWithExceptionHandler(() =>
            {
                // For IBAN the fallback is the universal payment service, not card replenishment.
                return GetServiceByIdAndEntryPage(serviceId, IbanEntryPage, withoutPayMethod) ?? GetUniversalPaymentService();
            });
        }


        /// <summary>
        /// Возвращает сервис перевода по Iban
        /// </summary>
        /// <param name="serviceId">Id сервиса. Если 0 - в общем сего берутся, иначе фиьтрация будет по id</param>
        /// <param name="withoutPayMethod">Тип метода, который не нужен</param>
        public ServiceInfo IbanTransferService(int serviceId, int withoutPayMethod = 0)
        {
            return this.ExecuteWithExceptionHandler(() =>
            {
                // There is no fallback here, so the result is null when the id is 0 or below or
                // does not qualify.
                return GetServiceByIdAndEntryPage(serviceId, IbanTransferPage, withoutPayMethod);
            });
        }

        /// <summary>
        /// Возвращает сервис для указанного ID и EntryPage
        /// </summary>
        /// <param name="serviceId">Id сервиса</param>
        /// <param name="entryPage">EntryPage</param>
        /// <param name="withoutPayMethod">Метод платежа, если равен нулю -- будет проигнорирован</param>
        private ServiceInfo GetServiceByIdAndEntryPage(int serviceId, string entryPage, int withoutPayMethod)
        {
            // Ids of 0 or below return null without querying, which lets the callers above use
            // their fallbacks.
            if (serviceId <= 0)
            {
                return null;
            }
            // serviceId and withoutPayMethod are ints placed straight into the text. The EntryPage
            // join is added only for a non-empty entryPage, so with null or "" any service with a
            // qualifying commission matches by id alone.
            var query = $@"SELECT s.serv_id FROM SERVICES s
                           JOIN COMMISSIONS_EX com ON com.serv_id = s.serv_id {(withoutPayMethod != 0
                    ? $"AND com.pay_method_id <> {withoutPayMethod}"
                    : string.Empty)}
                           {(string.IsNullOrEmpty(entryPage) ? string.Empty : "JOIN SERVICE_PARAMS sp ON sp.serv_id = s.serv_id AND sp.page_param_name = 'EntryPage' AND sp.varchar_value = @entry_page")}
                           WHERE s.serv_id = {serviceId}
                           LIMIT 1";
            int? servId;
            using (var com = new SQLiteCommand(query, Connection))
            {
                // The parameter is bound only when the query text contains @entry_page.
                if (!string.IsNullOrEmpty(entryPage))
                {
                    com.Parameters.AddWithValue("@entry_page", entryPage);
                }
                using (var reader = com.ExecuteReader())
                {
                    servId = null;
                    if (reader.HasRows)
                    {
                        reader.Read();
                        servId = DbValueHelper.SafeValue<int?>(reader, "serv_id");
                    }
                }
            }
            if (servId == null)
            {
                return null;
            }
            return GetServiceInfo(servId.Value);
        }

        /// <summary>
        /// Проверяет, имеется ли хоть один сервис для платежей, назначенных данной кнопке
        /// </summary>
        /// <param name="buttonId"></param>
        /// <param name="withoutPayMethod">Метод не для учета при расчете</param>
        public bool GetIsEnabledButton(int buttonId, int withoutPayMethod = 0)
        {
            // Cached per button and excluded method. The factory returns only the boolean, and
            // GetCacheValue is used here where the other methods use GetCache.
            return ServicesCacheManager.GetCacheValue(
                $"{MethodBase.GetCurrentMethod().Name}({buttonId}, {withoutPayMethod})", () =>
                {
                    return this.ExecuteWithExceptionHandler(() =>
                    {
                        // Unlike GetButtonIdsLevelsUp, this walks down: it starts at the button
                        // and adds every descendant through parent_button_id. A service counts
                        // when it is linked to any of these buttons, either by SERVICES.button_id
                        // or through SERVICES_SERVICE_BUTTONTS, in which case COALESCE prefers the
                        // direct link. Its commission method must differ from @without_pay_method,
                        // and a service with no commission rows passes through the IS NULL branch.
                        // It must also not be in technical break; that check reads only the
                        // directly linked row, so a service linked only through
                        // SERVICES_SERVICE_BUTTONTS passes it. Example: button 10 has child 11,
                        // service 5 on 11 has only method 3, and withoutPayMethod is 3, so the
                        // result is 0, giving false.
                        var query =
                            @"WITH RECURSIVE button_tree AS (
                                SELECT b.button_id
                                FROM SERVICES_BUTTONS b
                                WHERE b.button_id = @button_id

                                UNION ALL

                                SELECT b.button_id
                                FROM SERVICES_BUTTONS b
                                JOIN button_tree bt ON b.parent_button_id = bt.button_id
                            )
                            SELECT CASE WHEN EXISTS (
                                SELECT 1
                                FROM button_tree bt
                                LEFT JOIN SERVICES s 
                                       ON s.button_id = bt.button_id
                                LEFT JOIN SERVICES_SERVICE_BUTTONTS ssb 
                                       ON ssb.button_id = bt.button_id
                                LEFT JOIN COMMISSIONS_EX c
                                       ON c.serv_id = COALESCE(s.serv_id, ssb.serv_id)
                                WHERE (c.pay_method_id <> @without_pay_method
                                       OR c.pay_method_id IS NULL) 
                                      AND (s.in_technical_brake <> 1
                                           OR s.in_technical_brake IS NULL)
                                      AND COALESCE(s.serv_id, ssb.serv_id) IS NOT NULL
                            ) THEN 1 ELSE 0 END AS has_service;
                            ";

                        using (var com = new SQLiteCommand(query, Connection))
                        {
                            // Both values are bound as typed Int32 parameters; withoutPayMethod 0
                            // is compared as is, so every method with a non-zero id passes that
                            // check.
                            com.Parameters.Add("@button_id", DbType.Int32);
                            com.Parameters["@button_id"].Value = buttonId;

                            com.Parameters.Add("@without_pay_method", DbType.Int32);
                            com.Parameters["@without_pay_method"].Value = withoutPayMethod;

                            // The query returns a single 1 or 0, which becomes a boolean.
                            return DbValueHelper.SafeObjValue<int>(com.ExecuteScalar()) > 0;
                        }
                    }
                    );
                }, 720);
        }
    }
}
