/*
 * Reads and writes the terminal's SQLite service catalogue: which services and buttons show on the
 * top screen, the services of a group, a service's active flag, the count of integrity-checked
 * services, and stored button definitions. GetServiceInfoTop fills a page in two stages. Regular
 * top entries come first. GetNewServiceDefinitionsTop then adds "new" entries and is handed the
 * regular ones so it can skip them. Both public list readers go through ServicesCacheManager and
 * ExecuteWithExceptionHandler. UpdateButtonsInfo holds _locker and writes a button and its related
 * rows in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Interfaces;
using Interfaces.DB;
using log4net;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Exceptions;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.Media;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.UiResources;
using Garvifen.BusinessObjects.User;
using Garvifen.Terminal.Modules.Helper;
using Utilities.ExtensionHelpers;
using Interfaces.Repository;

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
        #region Special statement for services

        /// <summary>
        /// Returns candidate "new" entries, each either a standalone service or a top-level button.
        /// Entries already in excludeList are skipped. limitPageSize, filter and the pay method
        /// options go on to GetServiceDefinitionWrapper. Every returned item gets IsNewService set.
        /// </summary>
        private IEnumerable<ServiceInfo> GetNewServiceDefinitionsTop(
            int limitPageSize, IEnumerable<ServiceInfo> excludeList, 
            Func<int, bool, bool> filter,
            int payMethodId = 0, int withoutPayMethodId = 0, bool includePayoutService = false, bool enablePayoutService = false, bool isCart = false)
        {
            // Entries that carry a ButtonInfo are excluded by button id and all others by service
            // id. A service shown inside a button is therefore removed by excluding the button,
            // not the service.
            var excludeServiceIds = new HashSet<int>();
            var excludeButtonIds = new HashSet<int>();
            foreach (var item in excludeList)
            {
                if (item.ButtonInfo != null)
                {
                    excludeButtonIds.Add(item.ButtonInfo.ID);
                }
                else
                {
                    excludeServiceIds.Add(item.Service.ServiceID);
                }
            }
            // Placeholders: {0} excluded service ids, {1} excluded button ids, {2} and {3} the
            // Dynamic and NotPrinted position flag tests. {4} and {7} require a COMMISSIONS_EX row
            // for the pay method and are used only when payMethodId is non-zero. {5} drops payout
            // services unless included, and {6} drops cart-excluded services when isCart. The
            // first UNION branch lists services with no button. The second rolls services up to
            // their topmost ancestor button. The recursive CTE walks parent_button_id upward and
            // keeps the deepest level. Example: button 7 with parent 3 and root 3 gives rows
            // (NULL,7,0), (7,3,1), (3,NULL,2), so top_button_id is 3. The SQL always caps the
            // result at 20 rows, ordered by new_priority then serv_id, both descending.
            var sql = string.Format(@"SELECT * 
                    FROM ( SELECT s.serv_id as id, 
                                  s.activated as active_count, 
                                  s.group_priority,
                                  s.new_priority,
                    			  s.position,
                    			  sr.payment_count, 
                    			  0 as is_button, 
                    			  s.serv_id as serv_id, 
                                  1 button_type,
                                  null img,
                                  s.serv_id as min_serv_id,
                                  s.is_payout_service,
                                  s.is_excluded_from_cart
                            FROM  SERVICES s  
                    		LEFT  JOIN SERVICE_RATES sr on sr.service_id = s.serv_id  
                    		WHERE s.button_id is null
                            AND   {2}
                            and   {3}
                            AND   s.group_priority >= 0
                            AND   s.serv_id not in ({0})
                            AND   s.in_technical_brake IS NOT 1
                            {4}
                            {5}
                            {6}
                            UNION ALL 
                            select 	sb.top_button_id button_id,
                            	    sum(sb.activated) activated,
                                    max(sb.group_priority) group_priority,
                                    max(sb.new_priority) new_priority,
                            	    max(sb.position) position,
                            	    sum(sb.payment_count) payment_count,
                            	    1 as is_button,
                            	    max(sb.serv_id) serv_id, 
                            	    sb1.type_id,
                            	    sb1.univarsal_image img,
                                    min(sb.serv_id) as min_serv_id,
                                    sb.is_payout_service,
                                    sb.is_excluded_from_cart
                            from	(SELECT sum(s.activated) activated, 
                                            max(group_priority) group_priority,
                                            max(new_priority) new_priority,
                            				max(position) position,
                            				max(payment_count) payment_count,
                            				max(s.serv_id) serv_id, 
                            				(WITH RECURSIVE button_parent(id,parent_button_id, level) AS (
                            					values(NULL,sb.button_id,0) 
                            					union all
                            					SELECT sb1.button_id, sb1.parent_button_id, level+1 
                            					FROM   SERVICES_BUTTONS sb1, button_parent bp where sb1.button_id = bp.parent_button_id) 
                            				SELECT bp.id FROM button_parent bp order by bp.level desc limit 1) top_button_id,
                                            s.is_payout_service,
                                            s.is_excluded_from_cart
                            			FROM 	SERVICES s
                            			LEFT JOIN SERVICES_BUTTONS sb on sb.button_id = s.button_id
                                        LEFT OUTER JOIN SERVICES_SERVICE_BUTTONTS ssb 
                                            ON ssb.button_id = sb.button_id	
                                               AND  EXISTS (SELECT 1 
                                                            FROM SERVICES s 
                                                            WHERE s.serv_id = ssb.serv_id 
                                                                  AND  {3} 
                                                                  AND   s.serv_id not in ({0})
                                                                  {5} 
                                                                  {6} 
                                                                  AND s.in_technical_brake IS NOT 1 
                                                                  {4} )
                            			LEFT JOIN SERVICE_RATES sr on sr.service_id = s.serv_id  
                            			WHERE   s.group_priority >= 0 
                                        and     s.group_priority != 1
                                        and   {2}
                                        and   {3}
                                        AND   s.serv_id not in ({0})
                            			and   (s.button_id is not null OR s.serv_id = ssb.serv_id)
                                        AND   s.in_technical_brake IS NOT 1
                                        {5}
                                        {6}
                            			group by sb.button_id 
                            	    ) sb,
                            	    SERVICES_BUTTONS sb1
                            where	sb.top_button_id = sb1.button_id AND sb.top_button_id not in ({1})
                                {7}
                            group by sb.top_button_id
                    		) r
                    ORDER BY new_priority desc, serv_id desc
                    limit 20",
                excludeServiceIds.AggregatedStringWithSeparator(","),
                excludeButtonIds.AggregatedStringWithSeparator(","),
                HasNoFlag("s.position", BusinessObjects.Service.Position.Dynamic),
                HasNoFlag("s.position", BusinessObjects.Service.Position.NotPrinted),
                payMethodId != 0 ? string.Format("AND (SELECT com.serv_id FROM COMMISSIONS_EX com WHERE com.serv_id=s.serv_id AND com.pay_method_id = {0} LIMIT 1)", payMethodId) : string.Empty,
                (includePayoutService ? string.Empty : "AND s.is_payout_service != 1"),
                (isCart ? "AND (s.is_excluded_from_cart IS NULL OR s.is_excluded_from_cart != 1)" : string.Empty),
                payMethodId != 0 ? string.Format("AND EXISTS (SELECT com.serv_id FROM COMMISSIONS_EX com WHERE com.serv_id=sb.serv_id AND com.pay_method_id = {0} LIMIT 1)", payMethodId) : string.Empty);

            // limitPageSize is not in the SQL itself; it and the filter are applied by the
            // wrapper. The final false argument differs from how the regular top query is read.
            var newServices = GetServiceDefinitionWrapper(sql, limitPageSize, filter, withoutPayMethodId, includePayoutService, enablePayoutService, false);
            // The flag is set on the objects returned by the wrapper, so callers can tell new
            // entries from regular ones in the merged list.
            foreach (var sd in newServices)
            {
                sd.IsNewService = true;
            }
            return newServices;
        }

        /// <summary>
        /// Cached per argument combination, and the key starts with this method's name. Any
        /// exception is logged as fatal, and the factory then returns an empty list instead of
        /// throwing.
        /// </summary>
        public List<ServiceInfo> GetServicesForGroup(int groupid, int payMethodId = 0, int withoutPayMethodId = 0, bool includePayoutService = false, bool enablePayoutService = false, bool isCart = false)
        {
            // The key includes every argument, so for example group 5 with pay method 2 and group
            // 5 with no pay method get separate cache entries. 720 is passed to the cache as the
            // entry's lifetime setting.
            return ServicesCacheManager.GetCache(string.Format("{0}({1}, {2}, {3}, {4}, {5}, {6})", System.Reflection.MethodBase.GetCurrentMethod().Name, groupid, payMethodId, withoutPayMethodId, includePayoutService, enablePayoutService, isCart), () =>
            {
                try
                {
                    return ExecuteWithExceptionHandler(() =>
                    {
                        return GetServiceDefinitions(groupid, payMethodId, withoutPayMethodId, includePayoutService, enablePayoutService, isCart);
                    });
                }
                catch (Exception ex)
                {
                    Logger.Fatal(ex.Message, ex);
                }
                return new List<ServiceInfo>(0);
            }, 720);

            
        }

        
        /// <summary>
        /// Builds one page of top entries: regular services first, then new ones. The cache key
        /// holds the method name, the page size, the new-service count, the pay method ids and the
        /// three flags. Failures are logged as fatal and yield an empty list.
        /// </summary>
        public List<ServiceInfo> GetServiceInfoTop(int pageSize, int newServicesCount,
            Func<int, bool, bool> filter,
            int payMethodId = 0, int withoutPayMethodId = 0, bool includePayoutService = false, bool enablePayoutService = false, bool isCart = false)
        {
            return ServicesCacheManager.GetCache(String.Format("{0}({1}, {2}, {3}, {4}, {5}, {6}, {7})", System.Reflection.MethodBase.GetCurrentMethod().Name, pageSize, newServicesCount, payMethodId, withoutPayMethodId, includePayoutService, enablePayoutService, isCart), () =>
            {
                try
                {
                    return ExecuteWithExceptionHandler(() =>
                    {
                        // Space for regular entries is what remains after reserving room for new
                        // ones, never below zero. Example: pageSize 12 and newServicesCount 4 give
                        // 8 regular entries; pageSize 3 and newServicesCount 5 give 0.
                        var regularServicesLimit = Math.Max(pageSize - newServicesCount, 0);

                        // The regular list is built first because its contents become the
                        // exclusion list for the new-service query.
                        var services = GetServiceDefinitionsTop(regularServicesLimit, filter, payMethodId, withoutPayMethodId, includePayoutService, enablePayoutService, isCart);
                        
                        // New entries are appended after the regular ones, so page order is
                        // regular followed by new, with no duplicate ids or buttons between the
                        // two stages.
                        services.AddRange(GetNewServiceDefinitionsTop(newServicesCount, services, filter, payMethodId, withoutPayMethodId, includePayoutService, enablePayoutService, isCart));
                        return services;
                    });
                }
                catch (Exception ex)
                {
                    Logger.Fatal(ex.Message, ex);
                }
                return new List<ServiceInfo>(0);
            }, 720);
        }

        /// <summary>
        /// Reads the activated column directly, outside the cache, the exception wrapper and the
        /// lock. A missing row or a NULL value both give false.
        /// </summary>
        public bool IsServiceActive(int serviceId)
        {
            var result = false;
            using (var cmd = new SQLiteCommand(@"SELECT activated FROM SERVICES WHERE serv_id = @serv_id", this.Connection))
            {
                cmd.Parameters.Add("@serv_id", DbType.Int32);
                cmd.Parameters["@serv_id"].Value = serviceId;
                using (var reader = cmd.ExecuteReader())
                {
                    // Only the first row is read; serv_id is expected to match at most one row.
                    if (reader.HasRows)
                    {
                        reader.Read();
                        result  = reader.SafeValue<bool?>("activated") ?? false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Counts services whose integrity_data casts to a non-zero integer. NULL values and text
        /// that casts to 0 are not counted. Each read runs the query again.
        /// </summary>
        public int ServicesCount
        {
            get
            {
                return ExecuteWithExceptionHandler(() =>
                {
                    var servicesCount = 0;
                    // cast(... as integer) turns non-numeric text into 0, so such rows drop out of
                    // the count just like zero values.
                    using (var cmd = new SQLiteCommand(@"SELECT COUNT(*) as count FROM SERVICES where cast(integrity_data as integer) != 0 ", this.Connection))
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                reader.Read();
                                servicesCount = reader.SafeValue<int>("count");
                            }
                        }
                    }
                    // When no service passes the integrity test, service_hash is cleared on every
                    // row of SERVICES. This read therefore has a side effect on the database.
                    if (servicesCount == 0)
                    {
                        using (var cmd = new SQLiteCommand(@"UPDATE SERVICES set service_hash = NULL", this.Connection))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    return servicesCount;
                });
            }
        }

        #endregion

        /// <summary>
        /// Stores one button definition together with its images, service links and language.
        /// Everything runs under _locker and in a single transaction, so the writes commit
        /// together. A null button is ignored.
        /// </summary>
        public void UpdateButtonsInfo(ButtonInfo btnInfo)
        {
            ExecuteWithExceptionHandler(() =>
            {
                lock (_locker)
                {
                    // The null check sits inside the lock and the exception wrapper, so a null
                    // argument returns without opening a transaction.
                    if (btnInfo == null) return;
                    // Any exception before CheckAndCommit leaves the transaction uncommitted.
                    // Disposing it then discards the delete and all later writes.
                    using (var transaction = Connection.BeginTransaction())
                    {
                        // The existing row is deleted before the REPLACE. Columns not listed in
                        // the insert cannot carry over from the old row.
                        using (var cmd = new SQLiteCommand(
                           "DELETE FROM SERVICES_BUTTONS " +
                           "WHERE button_id = @button_id",
                           this.Connection, transaction))
                        {
                            cmd.Parameters.AddWithValue("@button_id", btnInfo.ID);
                            cmd.ExecuteNonQuery();
                        }

                        using (var cmd = new SQLiteCommand(
                            "REPLACE INTO SERVICES_BUTTONS (button_id, group_id, name, type_id, activated, button_show_without_childs, logo_image, normal_image, hot_image, univarsal_image, top_button_image, parent_button_id, hash, lang_dict_id) " +
                                                      "VALUES (@button_id, @group_id, @name, @type_id, @activated, @button_show_without_childs, @logo_image, @normal_image, @hot_image, @univarsal_image, @top_button_image, @parent_button_id, @hash, @lang_dict_id)",
                            this.Connection, transaction))
                        {
                            // The insert always writes false for button_show_without_childs and
                            // NULL for logo_image, normal_image and hot_image. Only the universal
                            // and top button images are stored as multimedia ids.
                            cmd.Parameters.Add("@button_id", DbType.Int32);
                            cmd.Parameters["@button_id"].Value = btnInfo.ID;
                            cmd.Parameters.Add("@group_id", DbType.Decimal);
                            cmd.Parameters["@group_id"].Value = btnInfo.GroupId;
                            cmd.Parameters.Add("@name", DbType.String);
                            cmd.Parameters["@name"].Value = btnInfo.Name;
                            cmd.Parameters.Add("@type_id", DbType.Int32);
                            cmd.Parameters["@type_id"].Value = btnInfo.TypeID;
                            cmd.Parameters.Add("@activated", DbType.Boolean);
                            cmd.Parameters["@activated"].Value = btnInfo.Activated;
                            cmd.Parameters.Add("@button_show_without_childs", DbType.Boolean);
                            cmd.Parameters["@button_show_without_childs"].Value = false;
                            cmd.Parameters.Add("@logo_image", DbType.Int32);
                            cmd.Parameters["@logo_image"].Value = DBNull.Value;
                            cmd.Parameters.Add("@normal_image", DbType.Int32);
                            cmd.Parameters["@normal_image"].Value = DBNull.Value;
                            cmd.Parameters.Add("@hot_image", DbType.Int32);
                            cmd.Parameters["@hot_image"].Value = DBNull.Value;
                            cmd.Parameters.Add("@univarsal_image", DbType.Int32);
                            cmd.Parameters["@univarsal_image"].Value = btnInfo.UniversalImage == null ? DBNull.Value : (object)btnInfo.UniversalImage.MultimediaId;
                            cmd.Parameters.Add("@top_button_image", DbType.Int32);
                            cmd.Parameters["@top_button_image"].Value = btnInfo.TopButtonImage == null ? DBNull.Value : (object)btnInfo.TopButtonImage.MultimediaId;
                            // AddWithValue infers the parameter type from ParentButtonId. The
                            // recursive top-button lookup in GetNewServiceDefinitionsTop walks
                            // these parent links.
                            cmd.Parameters.AddWithValue("@parent_button_id", btnInfo.ParentButtonId);
                            cmd.Parameters.Add("@hash", DbType.String);
                            // The hash is stored as its ToString text, so readers must compare it
                            // in that form.
                            cmd.Parameters["@hash"].Value = btnInfo.Hash.ToString();
                            cmd.Parameters.Add("@lang_dict_id", DbType.Int32);
                            // A missing Language is stored as NULL; a present one stores its
                            // LanguageId.
                            cmd.Parameters["@lang_dict_id"].Value = (object)btnInfo.Language?.LanguageId ?? DBNull.Value;
                            
                            cmd.ExecuteNonQuery();
                        }

                        // UpdateMultimedia is called for the universal image without a null check.
                        // The top and logo images are passed only when present, and the logo is
                        // saved as multimedia even though logo_image was written as NULL above.
                        UpdateMultimedia(btnInfo.UniversalImage, transaction);
                        if (btnInfo.TopButtonImage != null)
                        {
                            UpdateMultimedia(btnInfo.TopButtonImage, transaction);
                        }
                        if (btnInfo.LogoImage != null)
                        {
                            UpdateMultimedia(btnInfo.LogoImage, transaction);
                        }

                        // The service-to-button links and the button's language are rewritten
                        // inside the same transaction, so they commit or fail together with the
                        // button row.
                        UpdateServicesServiceButtons(transaction, btnInfo.ID, btnInfo.ServiceIds);
                        UpdateButtonLanguage(btnInfo.ID, btnInfo.Language, transaction);
                        // The commit happens last, after every related table has been written.
                        transaction.CheckAndCommit(true);
                    }
                }
            });
        }
    }
}
