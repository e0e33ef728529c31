/*
 * Reads the kiosk's service catalogue from SQLite and turns it into ServiceInfo lists for a group
 * screen, for the main-page quick buttons and for a paged main-page top list. Each query unions
 * standalone services (no button_id) with button rows, where the services under a button tree are
 * grouped by the topmost ancestor button found through a recursive CTE. Each reader loop maps rows
 * to ServiceDefinition objects and collapses a button holding a single service into that service.
 * It gathers the image ids it reads and hands them, with the definitions, to
 * ServiceDefinitionsToServicesList. Filters for technical break, payout services, cart exclusion
 * and payment-method commissions are spliced into the SQL text from the method arguments.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Reflection;
using Interfaces;
using Interfaces.DB;
using log4net;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.User;
using Garvifen.Terminal.Modules.SealedData;
using Garvifen.Terminal.Modules.Helper;
using Utilities.ExtensionHelpers;



namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer : IDBServerAddressManager
               , IDBAuthorizeManager
               , IDbAdManager
               , IDBBillsManager
               , IDBButtonsManager
               , IDBCashSnapshotManager
               , IDBServiceCardManager
               , IDBCassetteManager
               , IDBCertificates
               , IDBKioskDeviceManager
               , IDBDetailsManager
               , IDBEventManager
               , IExecuteQuery
               , IDBKioskData
               , IDBKioskLockManager
               , IDBLanguageManager
               , IDBPaymentMethodManager
               , IDBLogsManager
               , IDBMultimediaManager
               , IDBPaymentContext
               , IDBPaymentManager
               , IDBAdvertisementManager
               , IDBDispenserManager
               , IDBPayoutManager
               , IDBRequestCacheManager
               , IRestoreDatabasePassword
               , IDBServiceManager
               , IDBStatisticManager
               , IDBSurveyManager
               , IDBTerminalEvaluations
               , IDBToDos
               , IDBTrafficManager
               , IDBUiResourcesManager
               , IDBUserManager
               , ITerminalDbLayer
               , IDBManager
               , IInitializable
               , IDBTerminalDataProvider
               , IDBKioskEventManager
               , IDBSettingsConfig
    {
        private List<ServiceInfo> GetServiceDefinitions(int groupId, int payMethodId = 0, int withoutPayMethodId = 0,
        bool includePayoutService = false, bool enablePayoutService = false, bool isCart = false)
        {
            // Result column names come from the first SELECT of the UNION ALL, so button-branch
            // values land by position: button_id becomes id, activated becomes active_count,
            // serv_id becomes min_serv_id and sb1.type_id becomes button_type. A service belongs
            // to the group by its own group_id or by a SERVICES_SERVICE_GROUPS row. A standalone
            // service with group_priority 1 is rewritten to 999 so it sorts first, and
            // group_priority -2 rows are left out. The button branch counts matching services per
            // button, then sums those counts per root button.
            string sql = 
                @"SELECT * 
                    FROM ( SELECT s.serv_id as id, 
                                  1 as visible,
                                  s.activated as active_count,                                   
                                  case when s.group_priority = 1 then 999 else s.group_priority end as group_priority ,
                    			  sr.payment_count, 
                    			  0 as is_button, 
                    			  s.serv_id as min_serv_id, 
                    			  s.importance,
                                  1 button_type,
                                  s.position,
                                  null img,
                                  s.is_payout_service,
                                  s.is_excluded_from_cart
                            FROM  SERVICES s  
                    		LEFT  JOIN SERVICE_RATES sr on sr.service_id = s.serv_id
                    		WHERE s.button_id is null
                            AND   s.group_priority != -2
                            AND   " + HasNoFlag("s.position", Position.Filter) + @"                            
                            AND   (s.group_id = @group_id OR EXISTS (SELECT ssg.serv_id FROM SERVICES_SERVICE_GROUPS ssg WHERE ssg.serv_id = s.serv_id AND ssg.group_id = @group_id))
                            " + (payMethodId != 0 ? $"AND EXISTS (SELECT com.serv_id FROM COMMISSIONS_EX com WHERE com.serv_id=s.serv_id AND com.pay_method_id = {payMethodId} LIMIT 1)" : string.Empty) + @"
                            " + (payMethodId != 0 ? $"AND EXISTS (SELECT com.serv_id FROM COMMISSIONS_EX com WHERE com.serv_id=s.serv_id AND com.pay_method_id = {payMethodId} LIMIT 1)" : string.Empty) + @"
                            AND s.in_technical_brake IS NOT 1
                            " + (!includePayoutService ? "AND s.is_payout_service != 1" : string.Empty) + @"
                            " + (isCart ? "AND (s.is_excluded_from_cart IS NULL OR s.is_excluded_from_cart != 1)" : string.Empty) + @" 
                            UNION ALL  
                            select 	sb.top_button_id button_id,
                            	    sum(sb.visible) visible,
                            	    sum(sb.activated) activated,
                            	    max(sb.group_priority) group_priority,
                            	    sum(sb.payment_count) payment_count,
                            	    1 as is_button,
                            	    min(sb.serv_id) serv_id, 
                            	    min(sb.importance) importance,
                            	    sb1.type_id,
                            	    sb.position,
                            	    sb1.univarsal_image img,
                                    sb.is_payout_service,
                                    sb.is_excluded_from_cart
                            from	(SELECT sb.button_id,
                            	     	    sb.type_id,
                            	     	    s.position,
                            	     	    sb.univarsal_image,
                            	     	    count(s.serv_id) visible,
                            	     	    sum(s.activated) activated,
                            	     	    max(s.group_priority) group_priority,
                            	     	    min(s.serv_id) serv_id, 
                            	     	    min(s.importance) importance,
                            	     	    max(sr.payment_count) payment_count,
                            	     	    (WITH RECURSIVE button_parent(id,parent_button_id, level) AS (
                            	     	    	values(NULL,sb.button_id,0) 
                            	     	    	union all
                            	     	    	SELECT sb1.button_id, sb1.parent_button_id, level+1 
                            	     	    	FROM   SERVICES_BUTTONS sb1, button_parent bp where sb1.button_id = bp.parent_button_id)
                            	     	    SELECT bp.id FROM button_parent bp order by bp.level desc limit 1) top_button_id,
                                            s.is_payout_service,
                                            s.is_excluded_from_cart
                            	     FROM 	SERVICES_BUTTONS sb
                                     LEFT OUTER JOIN SERVICES_SERVICE_BUTTONTS ssb 
                                        ON ssb.button_id = sb.button_id		
                                           AND EXISTS (
                                                SELECT 1 
                                                FROM SERVICES s 
                                                WHERE s.serv_id = ssb.serv_id 
                                                      AND " + HasNoFlag("s.position", Position.Filter) + @" 
                                                      AND s.in_technical_brake IS NOT 1 
                                                      " + (!includePayoutService ? "AND s.is_payout_service != 1" : string.Empty) + @" 
                                                      " + (isCart ? "AND (s.is_excluded_from_cart IS NULL OR s.is_excluded_from_cart != 1)" : string.Empty) + @" 
                                                      " + (payMethodId != 0 ? $"AND (SELECT com.serv_id FROM COMMISSIONS_EX com WHERE com.serv_id=s.serv_id AND com.pay_method_id = {payMethodId} LIMIT 1)" : string.Empty) + @" )
                                     JOIN SERVICES s 
                                        ON (sb.button_id = s.button_id OR s.serv_id = ssb.serv_id) 
                                            AND s.in_technical_brake IS NOT 1 
                                            AND " + HasNoFlag("s.position", Position.Filter) + @" 
                                            " + (!includePayoutService ? "AND s.is_payout_service != 1" : string.Empty) + @" 
                                            " + (isCart ? "AND (s.is_excluded_from_cart IS NULL OR s.is_excluded_from_cart != 1)" : string.Empty) + @" 
                                            AND (s.group_id = @group_id OR EXISTS (SELECT ssg.serv_id FROM SERVICES_SERVICE_GROUPS ssg WHERE ssg.serv_id = s.serv_id AND ssg.group_id = @group_id)) 
                                            AND s.button_id is not null " + (payMethodId != 0 ? $"AND (SELECT com.serv_id FROM COMMISSIONS_EX com WHERE com.serv_id=s.serv_id AND com.pay_method_id = {payMethodId} LIMIT 1)" : string.Empty) + @"				 
                                     left outer join SERVICE_RATES sr on sr.service_id = s.serv_id 
                            	     group by sb.button_id
                            	    ) sb,
                            	    SERVICES_BUTTONS sb1
                            where	sb.top_button_id = sb1.button_id
                            " + (payMethodId != 0 ? $"AND (SELECT com.serv_id FROM COMMISSIONS_EX com WHERE com.serv_id=sb.serv_id AND com.pay_method_id = {payMethodId} LIMIT 1)" : string.Empty) + @"
                            group by sb.top_button_id
                    		) r  
                    ORDER BY ifnull(group_priority, 0) desc, 
                             ifnull(case when group_priority == -3 then -3 when group_priority < 0 then 0 else group_priority end, 0) desc,
                             ifnull(payment_count, 0) desc, 
                             ifnull(importance, 999), 
                             ifnull(min_serv_id, 0)";

            // Rows arrive sorted by group_priority descending with NULL as 0, then payment_count
            // descending, importance ascending with NULL as 999, then min_serv_id ascending;
            // resAll keeps that order.
            var resAll = new List<ServiceDefinition>();
            // A set, so an image id met on several rows is stored once.
            var imageIds = new HashSet<int>();
            // The command and reader are disposed when the blocks end; the shared Connection is
            // left open.
            using (var command = new SQLiteCommand(sql, Connection))
            {
                // The same @group_id appears in both union branches, so one binding serves both.
                command.Parameters.AddWithValue("@group_id", groupId);
                using (var r = command.ExecuteReader())
                {
                    while (r.Read())
                    {
                        // is_button is the constant 0 in the standalone SELECT and 1 in the button
                        // SELECT.
                        var isButton = DbValueHelper.SafeValue<int>(r, "is_button") == 1;
                        var id = DbValueHelper.SafeValue<int>(r, "id");
                        // For a standalone service this is its activated flag; for a button it is
                        // the sum over its services, so a button is active when at least one of
                        // them is activated.
                        var isActive = DbValueHelper.SafeValue<int>(r, "active_count") > 0;
                        // img is NULL for standalone rows and the root button's image for button
                        // rows.
                        var img = DbValueHelper.SafeValue<int?>(r, "img");
                        if (img.HasValue)
                        {
                            imageIds.Add(img.Value);
                        }

                        ServiceDefinition dfn;
                        // visible on a button row is the number of matching services in the root's
                        // whole subtree, and button_type is the root's type_id. With exactly one
                        // service and type 1 the button is replaced by that service: a root whose
                        // tree holds only service 42 becomes a definition with Id 42 and IsButton
                        // false. A button with three services, or of another type, keeps the root
                        // button id. Standalone rows also carry visible 1 and button_type 1 but
                        // fail the isButton test.
                        if (isButton && DbValueHelper.SafeValue<int>(r, "visible") == 1 && DbValueHelper.SafeValue<int>(r, "button_type") == 1)
                        {
                            dfn = new ServiceDefinition { Id = DbValueHelper.SafeValue<int>(r, "min_serv_id"), IsButton = false, IsActive = isActive, ImageId = img, IsPayout = DbValueHelper.SafeValue<bool>(r, "is_payout_service"), IsExcludedFromCart = DbValueHelper.SafeValue<bool?>(r, "is_excluded_from_cart") };
                        }
                        else
                        {
                            // id is serv_id for standalone rows and the root button id for button
                            // rows.
                            dfn = new ServiceDefinition { Id = id, IsButton = isButton, IsActive = isActive, ImageId = img, IsPayout = DbValueHelper.SafeValue<bool>(r, "is_payout_service"), IsExcludedFromCart = DbValueHelper.SafeValue<bool?>(r, "is_excluded_from_cart") };
                        }

                        resAll.Add(dfn);
                    }
                }
            }
            // Definitions and image ids go on in SQL order, with false as the fourth argument,
            // whereas GetServiceForMainButton passes true there.
            return ServiceDefinitionsToServicesList(resAll, imageIds, withoutPayMethodId, false, includePayoutService, enablePayoutService, isCart);
        }

        /// <summary>
        /// Returns the requested main-page entries or, when ServIds is null or empty, the two
        /// best-ranked main-page entries. Each given id is matched against serv_id of standalone
        /// services and against top_button_id of button groups, so the list may mix service ids and
        /// root button ids. The result is cached by ServicesCacheManager under a key built from the
        /// method name and all arguments, with 720 passed as its last argument.
        /// </summary>
        public List<ServiceInfo> GetServiceForMainButton(IEnumerable<int> ServIds, int payMethodId = 0, bool includePayoutService = false, bool isCart = false)
        {
            // The key keeps the ids in their given order, so [5,10] and [10,5] are cached apart;
            // this matters because that order decides the sort direction.
            return ServicesCacheManager.GetCache(
                $"{MethodBase.GetCurrentMethod().Name}({ServIds.AggregatedStringWithSeparator(",")} {payMethodId}, {includePayoutService}, {isCart})",
                () =>
                {
                    // showAll decides the format slots. With no ids, slots 0 and 4 restrict both
                    // branches to group_priority >= 0 and != 1 plus the HasNoFlag conditions for
                    // OnMainSearch and Filter. Slot 7 then adds main_priority, payment_count and
                    // importance ordering, and slot 9 limits the result to 2 rows. With ids, slot
                    // 0 becomes serv_id IN (...), slot 5 becomes top_button_id IN (...), and the
                    // limit equals the number of ids.
                    var showAll = ServIds == null || !ServIds.Any();
                    // Only the first two ids are compared, and ElementAtOrDefault yields 0 past
                    // the end, so a single positive id also sets isDesc. For [10, 5] rows sort by
                    // min_serv_id descending, for [5, 10] ascending; with explicit ids min_serv_id
                    // is the only sort key.
                    var isDesc = !showAll && ServIds.ElementAtOrDefault(0) > ServIds.ElementAtOrDefault(1);

                    //Функция должна возращать сервисы с флагом поиска на главной 

                    var sql = string.Format(
                        @"SELECT * 
                    FROM ( SELECT s.serv_id as id, 
                                  s.activated as active_count, 
                                  case when s.group_priority = 2 then 999 else s.main_priority end as main_priority,
                                  s.group_priority,
                    			  s.position,
                    			  sr.payment_count, 
                    			  0 as is_button, 
                    			  s.serv_id as min_serv_id, 
                    			  s.importance,
                                  1 button_type,
                                  null img,
                                  s.is_payout_service,
                                  s.is_excluded_from_cart
                            FROM  SERVICES s 
                    		LEFT  JOIN SERVICE_RATES sr on sr.service_id = s.serv_id
                    		WHERE s.button_id is null
                            AND s.in_technical_brake IS NOT 1
                            {0}
                            {1}
                            {2}
                            {3}
                            UNION ALL 
                            select 	sb.top_button_id button_id,
                            	    sum(sb.activated) activated,
                                    max(sb.main_priority) main_priority,
                                    max(sb.group_priority) group_priority,
                            	    max(sb.position) position,
                            	    sum(sb.payment_count) payment_count,
                            	    1 as is_button,
                            	    min(sb.serv_id) serv_id, 
                            	    min(sb.importance) importance,
                            	    sb1.type_id,
                            	    sb1.univarsal_image img,
                                    NULL is_payout_service,
                                    NULL is_excluded_from_cart
                            from	(SELECT sum(s.activated) activated, 
                                            max(main_priority) main_priority,
                                            max(group_priority) group_priority,
                            				max(position) position,
                            				max(payment_count) payment_count,
                            				min(s.serv_id) serv_id, 
                            				min(importance) importance,
                            				(WITH RECURSIVE button_parent(id,parent_button_id, level) AS (
                            					values(NULL,sb.button_id,0) 
                            					union all
                            					SELECT sb1.button_id, sb1.parent_button_id, level+1 
                            					FROM   SERVICES_BUTTONS sb1, button_parent bp where sb1.button_id = bp.parent_button_id) 
                            				SELECT bp.id FROM button_parent bp order by bp.level desc limit 1) top_button_id
                            			FROM 	SERVICES s
                            			LEFT JOIN SERVICES_BUTTONS sb on sb.button_id = s.button_id
                            			LEFT JOIN SERVICE_RATES sr on sr.service_id = s.serv_id  
                            			WHERE  	{4}
                                        AND s.in_technical_brake IS NOT 1
                            			group by sb.button_id
                            	    ) sb,
                            	    SERVICES_BUTTONS sb1
                            where	sb.top_button_id = sb1.button_id
                                {5} 
                                {6}
                            group by sb.top_button_id
                    		) r  
                    ORDER BY  {7}
                             ifnull(min_serv_id, 0) {8}
                    limit {9}", showAll ? @"
                            AND   s.group_priority >= 0 
                            and   s.group_priority != 1
                            and   " + HasNoFlag("s.position", Position.OnMainSearch) + @"
                            and   " + HasNoFlag("s.position", Position.Filter) : ("AND s.serv_id IN (" + ServIds.AggregatedStringWithSeparator(",") + ")"), payMethodId != 0 ? $"AND EXISTS (SELECT com.serv_id FROM COMMISSIONS_EX com WHERE com.serv_id=s.serv_id AND com.pay_method_id = {payMethodId} LIMIT 1)" : string.Empty, !includePayoutService ? "AND s.is_payout_service != 1" : string.Empty, isCart ? "AND (s.is_excluded_from_cart IS NULL OR s.is_excluded_from_cart != 1)" : string.Empty, showAll ? @"s.group_priority >= 0 
                                        AND     s.group_priority != 1
                                        AND   " + HasNoFlag("s.position", Position.OnMainSearch) + @"
                                        AND   " + HasNoFlag("s.position", Position.Filter) + @"
                                        " + (!includePayoutService ? "AND s.is_payout_service != 1" : string.Empty) + @"
                                        " + (isCart ? "AND (s.is_excluded_from_cart IS NULL OR s.is_excluded_from_cart != 1)" : string.Empty) + @"
                            			AND   s.button_id is not null" : "s.button_id is not null", showAll ? string.Empty : ("AND sb.top_button_id IN (" + ServIds.AggregatedStringWithSeparator(",") + ")"), payMethodId != 0 ? $"AND (SELECT com.serv_id FROM COMMISSIONS_EX com WHERE com.serv_id=sb.serv_id AND com.pay_method_id = {payMethodId} LIMIT 1)" : string.Empty, showAll ? @"
                             ifnull(main_priority, 0) desc, 
                             ifnull(payment_count, 0) desc, 
                             ifnull(importance, 999)," : string.Empty, isDesc && !showAll ? "DESC" : string.Empty, showAll ? 2 : ServIds.Count());

                    // In the showAll case a service with group_priority 2 gets main_priority 999
                    // in the SQL and so comes first here.
                    var resAll = new List<ServiceDefinition>();
                    var imageIds = new HashSet<int>();
                    using (var command = new SQLiteCommand(sql, Connection))
                    {
                        using (var r = command.ExecuteReader())
                        {
                            while (r.Read())
                            {
                                var isButton = DbValueHelper.SafeValue<int>(r, "is_button") == 1;
                                var id = DbValueHelper.SafeValue<int>(r, "id");
                                // In this query a button's active_count is the sum of activated
                                // flags of its services, so isActive holds when any of them is
                                // activated.
                                var isActive = DbValueHelper.SafeValue<int>(r, "active_count") > 0;
                                var img = DbValueHelper.SafeValue<int?>(r, "img");
                                if (img.HasValue)
                                {
                                    imageIds.Add(img.Value);
                                }

                                ServiceDefinition dfn;
                                // This query has no visible column, so the single-service test
                                // uses active_count == 1: a button whose root type_id is 1 and
                                // which has exactly one activated service is collapsed. For
                                // services 7 and 9 with one of them activated, active_count is 1
                                // and the Id becomes 7, the smaller serv_id. Button rows here
                                // select NULL for is_payout_service and is_excluded_from_cart.
                                if (isButton && DbValueHelper.SafeValue<int>(r, "active_count") == 1 && DbValueHelper.SafeValue<int>(r, "button_type") == 1)
                                {
                                    dfn = new ServiceDefinition { Id = DbValueHelper.SafeValue<int>(r, "min_serv_id"), IsButton = false, IsActive = isActive, ImageId = img, IsPayout = DbValueHelper.SafeValue<bool>(r, "is_payout_service"), IsExcludedFromCart = DbValueHelper.SafeValue<bool?>(r, "is_excluded_from_cart") };
                                }
                                else
                                {
                                    dfn = new ServiceDefinition { Id = id, IsButton = isButton, IsActive = isActive, ImageId = img, IsPayout = DbValueHelper.SafeValue<bool>(r, "is_payout_service"), IsExcludedFromCart = DbValueHelper.SafeValue<bool?>(r, "is_excluded_from_cart") };
                                }

                                resAll.Add(dfn);
                            }
                        }
                    }
                    // withoutPayMethodId is fixed at 0 and the fourth argument is true;
                    // includePayoutService and isCart act only through the SQL text.
                    return ServiceDefinitionsToServicesList(resAll, imageIds, 0, true);
                }, 720);
        }

        /// <summary>
        /// Runs a prepared query and keeps at most limitPageSize rows that pass filter, which
        /// receives the definition's Id and IsActive after button collapsing. Reading stops as soon
        /// as the page is full, so later rows are never mapped. Image ids are collected from every
        /// row read, including rejected ones. Example: with limitPageSize 10, if the filter rejects
        /// 5 of the first 15 rows, the loop ends after row 15 holding 10 definitions. With
        /// limitPageSize 0 or less the check after the first row ends the loop.
        /// </summary>
        private List<ServiceInfo> GetServiceDefinitionWrapper(string query, int limitPageSize, Func<int, bool, bool> filter, int withoutPayMethodId = 0,
            bool includePayoutService = false, bool enablePayoutService = false, bool isCart = false)
        {
            var res = new List<ServiceDefinition>();
            var imageIds = new HashSet<int>();
            using (var command = new SQLiteCommand(query, Connection))
            {
                using (var r = command.ExecuteReader())
                {
                    while (r.Read())
                    {
                        var isButton = DbValueHelper.SafeValue<int>(r, "is_button") == 1;
                        var id = DbValueHelper.SafeValue<int>(r, "id");
                        var isActive = DbValueHelper.SafeValue<int>(r, "active_count") > 0;
                        var img = DbValueHelper.SafeValue<int?>(r, "img");
                        if (img.HasValue)
                        {
                            imageIds.Add(img.Value);
                        }

                        ServiceDefinition dfn;
                        // Same single-service collapse as in GetServiceForMainButton, keyed on
                        // active_count == 1 and root type_id 1.
                        if (isButton && DbValueHelper.SafeValue<int>(r, "active_count") == 1 && DbValueHelper.SafeValue<int>(r, "button_type") == 1)
                        {
                            dfn = new ServiceDefinition { Id = DbValueHelper.SafeValue<int>(r, "min_serv_id"), IsButton = false, IsActive = isActive, ImageId = img, IsPayout = DbValueHelper.SafeValue<int>(r, "is_payout_service") == 1, IsExcludedFromCart = DbValueHelper.SafeValue<bool?>(r, "is_excluded_from_cart") };
                        }
                        else
                        {
                            dfn = new ServiceDefinition { Id = id, IsButton = isButton, IsActive = isActive, ImageId = img, IsPayout = DbValueHelper.SafeValue<bool>(r, "is_payout_service"), IsExcludedFromCart = DbValueHelper.SafeValue<bool?>(r, "is_excluded_from_cart") };
                        }

                        // Both operands call filter with the same Id and IsActive, so a row is
                        // kept exactly when filter returns true, for buttons and services alike.
                        if ((isButton && filter(dfn.Id, dfn.IsActive)) || filter(dfn.Id, dfn.IsActive))
                        {
                            res.Add(dfn);
                        }

                        if (res.Count >= limitPageSize)
                        {
                            break;
                        }
                    }
                }
            }
            // withoutPayMethodId, includePayoutService, enablePayoutService and isCart reach
            // ServiceDefinitionsToServicesList unchanged.
            return ServiceDefinitionsToServicesList(res, imageIds, withoutPayMethodId, false, includePayoutService, enablePayoutService, isCart);
        }

        /// <summary>
        /// Builds the ranked candidates for the main page: standalone services and root buttons
        /// with group_priority &gt;= 0 and not 1, passing the HasNoFlag conditions for OnMainSearch
        /// and Filter, and not in technical break. Commission, payout and cart conditions are added
        /// from the arguments. The query returns at most 60 rows ordered by main_priority,
        /// payment_count and importance. GetServiceDefinitionWrapper then filters them and trims to
        /// limitPageSize, so a page can never hold more than 60 entries.
        /// </summary>
        private List<ServiceInfo> GetServiceDefinitionsTop(int limitPageSize, Func<int, bool, bool> filter, int payMethodId = 0, int withoutPayMethodId = 0, 
            bool includePayoutService = false, bool enablePayoutService = false, bool isCart = false)
        {
            // The recursive CTE finds a button's root: it starts from (NULL, B, 0), and each step
            // takes the button whose id equals the previous parent_button_id, adding 1 to level.
            // For button 5 whose parent is 3, and 3 has no parent, the rows are (NULL,5,0),
            // (5,3,1) and (3,NULL,2). No button matches a NULL parent, so the walk stops, and the
            // row with the highest level yields 3. Services reach a button by their own button_id
            // or through a SERVICES_SERVICE_BUTTONTS link whose join only matches services passing
            // the same filters.
            var q = @"
                    SELECT * 
                    FROM ( SELECT s.serv_id as id, 
                                  s.activated as active_count, 
                                  case when s.group_priority = 2 then 999 else s.main_priority end as main_priority,
                                  s.group_priority,
                    			  s.position,
                    			  sr.payment_count, 
                    			  0 as is_button, 
                    			  s.serv_id as min_serv_id, 
                    			  s.importance,
                                  1 button_type,
                                  null img,
                                  s.is_payout_service,
                                  s.is_excluded_from_cart
                            FROM  SERVICES s 
                    		LEFT  JOIN SERVICE_RATES sr on sr.service_id = s.serv_id
                    		WHERE s.button_id is null
                            AND   s.group_priority >= 0 
                            and   s.group_priority != 1
                            and   " + HasNoFlag("s.position", Position.OnMainSearch) + @"
                            and   " + HasNoFlag("s.position", Position.Filter) + @"
                            " + (payMethodId != 0 ? $"AND EXISTS (SELECT com.serv_id FROM COMMISSIONS_EX com WHERE com.serv_id=s.serv_id AND com.pay_method_id = {payMethodId} LIMIT 1)" : string.Empty) + @"
                            AND   s.in_technical_brake IS NOT 1
                            " + (!includePayoutService ? "AND s.is_payout_service != 1" : string.Empty) + @"
                            " + (isCart ? "AND (s.is_excluded_from_cart IS NULL OR s.is_excluded_from_cart != 1)" : string.Empty) + @"
                            UNION ALL 
                            select 	sb.top_button_id button_id,
                            	    sum(sb.activated) activated,
                                    max(sb.main_priority) main_priority,
                                    max(sb.group_priority) group_priority,
                            	    max(sb.position) position,
                            	    sum(sb.payment_count) payment_count,
                            	    1 as is_button,
                            	    min(sb.serv_id) serv_id, 
                            	    min(sb.importance) importance,
                            	    sb1.type_id,
                            	    sb1.univarsal_image img,
                                    sb.is_payout_service,
                                    sb.is_excluded_from_cart
                            from	(SELECT sum(s.activated) activated, 
                                            max(main_priority) main_priority,
                                            max(group_priority) group_priority,
                            				max(position) position,
                            				max(payment_count) payment_count,
                            				min(s.serv_id) serv_id, 
                            				min(importance) importance,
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
                                               AND EXISTS (SELECT 1 
                                                            FROM SERVICES s 
                                                            WHERE s.serv_id = ssb.serv_id 
                                                                  AND s.in_technical_brake IS NOT 1 
                                                                  AND  " + HasNoFlag("s.position", Position.Filter) + @" 
                                                                  " + (!includePayoutService ? "AND s.is_payout_service != 1" : string.Empty) + @" 
                                                                  " + (isCart ? "AND (s.is_excluded_from_cart IS NULL OR s.is_excluded_from_cart != 1)" : string.Empty) + @" 
                                                                  " + (payMethodId != 0 ? $"AND (SELECT com.serv_id FROM COMMISSIONS_EX com WHERE com.serv_id=s.serv_id AND com.pay_method_id = {payMethodId} LIMIT 1)" : string.Empty) + @" )
                            			LEFT JOIN SERVICE_RATES sr on sr.service_id = s.serv_id  
                            			WHERE  	s.group_priority >= 0 
                                        and     s.group_priority != 1
                                        and   " + HasNoFlag("s.position", Position.OnMainSearch) + @"
                                        and   " + HasNoFlag("s.position", Position.Filter) + @"
                            			and 	(s.button_id is not null OR s.serv_id = ssb.serv_id)
                                        AND   s.in_technical_brake IS NOT 1 
                                        " + (!includePayoutService ? "AND s.is_payout_service != 1" : string.Empty) + @"
                                        " + (isCart ? "AND (s.is_excluded_from_cart IS NULL OR s.is_excluded_from_cart != 1)" : string.Empty) + @"
                            			group by sb.button_id
                            	    ) sb,
                            	    SERVICES_BUTTONS sb1
                            where	sb.top_button_id = sb1.button_id
                                " + (payMethodId != 0 ? $"AND (SELECT com.serv_id FROM COMMISSIONS_EX com WHERE com.serv_id=sb.serv_id AND com.pay_method_id = {payMethodId} LIMIT 1)" : string.Empty) + @"
                                group by sb.top_button_id
                    		) r  
                    ORDER BY 
                             ifnull(main_priority, 0) desc, 
                             ifnull(payment_count, 0) desc, 
                             ifnull(importance, 999), 
                             ifnull(min_serv_id, 0)
                    limit 60";
            // The wrapper reads these rows in SQL order, applying filter and the page size.
            return GetServiceDefinitionWrapper(q, limitPageSize, filter, withoutPayMethodId, includePayoutService, enablePayoutService, isCart);
        }
    }


}
