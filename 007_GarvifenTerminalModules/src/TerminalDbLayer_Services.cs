/*
 * Reads the terminal's service menu from SQLite: the services and child buttons under one menu
 * button, the visible service groups, a service id to hash map, and the commission rows of one
 * service. GetServicesForButton and Groups are served through ServicesCacheManager with a 720
 * lifetime, while ExistingServices queries on every read. GetServicesForButton turns each query
 * row into a ServiceDefinition and collects image ids. It hands both to
 * ServiceDefinitionsToServicesList, which fetches the images in one call and sets each item's
 * IsEnabled from commissions, the kiosk's POS payment method and the payout flags. All queries use
 * the shared Connection, and only Groups takes _locker.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Media;
using Garvifen.BusinessObjects.Service;
using Interfaces.DB.Enums;
using Interfaces.Repository;
using Garvifen.Terminal.Modules.Helper;
using Garvifen.Terminal.Modules.SealedData;
using Garvifen.BusinessObjects.Payments;
using Interfaces;
using Utilities.ExtensionHelpers;

#endregion

#pragma warning disable 420

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer

    {
        #region IDBKioskData Members

        /// <summary>
        /// Returns what a menu button shows: its own and linked services plus its direct child
        /// buttons, filtered by payment method, payout and cart flags, in display order.
        /// </summary>
        public List<ServiceInfo> GetServicesForButton(int buttonId, int payMethodId = 0, int withoutPayMethodId = 0, bool includePayoutService = false, bool enablePayoutService = false, bool isCart = false)
        {
            // The key is the method name plus buttonId, payMethodId, withoutPayMethodId, isCart,
            // includePayoutService and enablePayoutService. GetCurrentMethod is evaluated here, not in the local function, so the name
            // part is "GetServicesForButton". The lifetime argument is 12 * 60 = 720.
            return ServicesCacheManager.GetCache($"{MethodBase.GetCurrentMethod().Name}({buttonId},{payMethodId},{withoutPayMethodId}, {isCart},{includePayoutService},{enablePayoutService})", () => GetServices(), 12 * 60);
            // Factory handed to the cache: it runs the query, maps each row to a ServiceDefinition
            // and converts the whole set in one call.
            List<ServiceInfo> GetServices()
            {
                // The query unions two row kinds. The first lists services attached to the button,
                // either by SERVICES.button_id or through a SERVICES_SERVICE_BUTTONTS link. It
                // drops group_priority -2, rows with the hide flag, rows in technical brake,
                // payout services unless includePayoutService, and cart-excluded services when
                // isCart. When payMethodId is non-zero it also drops services with no
                // COMMISSIONS_EX row for that method. These rows carry is_button 0 and button_type
                // 1.
                return ExecuteWithExceptionHandler(() =>
                {
                    // The second branch walks every descendant button recursively from @button_id.
                    // For each one it takes the max priority, position and payment count of its
                    // own services and, as serv_id, a qualifying service found anywhere in its
                    // subtree. WHERE bp.serv_id > 0 drops the seed row and buttons with no
                    // qualifying service below them. Only direct children of @button_id are kept,
                    // with is_button 1. In ORDER BY, rows with bit 16 of position go last and rows
                    // with bit 8 go first. Then come higher priority and payment count, lower
                    // importance (null counts as 999), and lower min_serv_id.
                    var serviceWithOutHiddeQuery = $@"  select 	*
                    from 	(SELECT DISTINCT s.serv_id as id, 
                    		            1 as visible,
                    			        s.activated as active_count,                                   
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
                    		FROM  	SERVICES s  
                            LEFT OUTER JOIN SERVICES_SERVICE_BUTTONTS ssb 
                                ON ssb.button_id = @button_id
                                   AND EXISTS (SELECT 1 
                                               FROM SERVICES s 
                                               WHERE s.serv_id = ssb.serv_id 
                                                     AND s.in_technical_brake IS NOT 1 
                                                     AND {HasNoFlag("s.position", Position.hideServIfLastUsedButtonLevel)} 
                                                     {(includePayoutService ? string.Empty : "AND s.is_payout_service != 1")} 
                                                     {(isCart ? "AND (s.is_excluded_from_cart IS NULL OR s.is_excluded_from_cart != 1)" : string.Empty)} 
                                                     {(payMethodId != 0 ? $"AND (SELECT com.serv_id FROM COMMISSIONS_EX com WHERE com.serv_id=s.serv_id AND com.pay_method_id = {payMethodId} LIMIT 1)" : string.Empty)} )

                    		LEFT JOIN SERVICE_RATES sr on sr.service_id = s.serv_id  
                    		WHERE   (s.button_id = @button_id OR ssb.serv_id = s.serv_id)  
                            AND     s.group_priority != -2
                    		AND     {HasNoFlag("s.position", Position.hideServIfLastUsedButtonLevel)}  
                            AND     s.in_technical_brake IS NOT 1
                    		{(payMethodId != 0 ? $"AND EXISTS (SELECT com.serv_id FROM COMMISSIONS_EX com WHERE com.serv_id=s.serv_id AND com.pay_method_id = {payMethodId} LIMIT 1)" : string.Empty)}
                            {(includePayoutService ? string.Empty : "AND s.is_payout_service != 1")}
                            {(isCart ? "AND (s.is_excluded_from_cart IS NULL OR s.is_excluded_from_cart != 1)" : string.Empty)}
                            UNION ALL
                    		SELECT 	sb.button_id,
                    				1 as visible,
                    			    bt.activated,
                    			    bt.group_priority,
                    			    bt.position,
                    			    bt.payment_count,
                    			    1 as buttom,
                    			    bt.serv_id,
                    			    bt.importance,
                    			    bt.type_id,
                    			    bt.img,
                                    bt.is_payout_service,
                                    bt.is_excluded_from_cart
                    		FROM 	SERVICES_BUTTONS sb,
                    				(   select q2.*, sum(q1.visible) total_services
                    					from 	(	
                                            WITH RECURSIVE button_parent(button_id, type_id, img, visible, activated, group_priority, position, payment_count, serv_id, importance, is_payout_service, is_excluded_from_cart) AS (
                    									values(@button_id,0,null,0,0,0,null,0,0,0,0,0) 
                    									union all
                    									SELECT 	sb1.button_id,
                    											sb1.type_id,
                    											sb1.univarsal_image img,
                    											1 as visible,			
                    											1 as activated,			
                    											max(s.group_priority) group_priority,
                    											max(s.position) position,
                    											max(sr.payment_count) payment_count,
                    											min((WITH RECURSIVE generation_buttons AS ( SELECT button_id,
                                                                                                         parent_button_id
                                                                                                    FROM SERVICES_BUTTONS
                                                                                                    WHERE button_id = sb1.button_id
                                                                                                UNION ALL
                                                                                                    SELECT child.button_id,
                                                                                                         child.parent_button_id
                                                                                                    FROM SERVICES_BUTTONS child
                                                                                                    JOIN generation_buttons g
                                                                                                      ON g.button_id = child.parent_button_id
                                                                                                )
                                                                                                SELECT s.serv_id AS button_id
                                                                                                FROM generation_buttons g
                                                                                                JOIN SERVICES s ON s.button_id = g.button_id
                                                                                                WHERE s.group_priority >=0 AND s.in_technical_brake IS NOT 1 and {HasNoFlag("s.position", Position.hideServIfLastUsedButtonLevel)} 
                                                                                                {(includePayoutService ? string.Empty : "AND s.is_payout_service != 1")}
                                                                                                {(isCart ? "AND (s.is_excluded_from_cart IS NULL OR s.is_excluded_from_cart != 1)" : string.Empty)})) serv_id,			
                    											min(s.importance) importance,
                                                                s.is_payout_service,
                                                                s.is_excluded_from_cart
                    									FROM   	SERVICES_BUTTONS sb1
                    									join 	button_parent bp on sb1.parent_button_id = bp.button_id
                    									left join SERVICES s on s.button_id = sb1.button_id and s.group_priority >=0 and {HasNoFlag("s.position", Position.hideServIfLastUsedButtonLevel)} AND s.in_technical_brake IS NOT 1
                                                        {(includePayoutService ? string.Empty : "AND s.is_payout_service != 1")}
                                                        left join SERVICE_RATES sr on sr.service_id = s.serv_id
                    									group by sb1.button_id) 
                    									SELECT bp.* FROM button_parent bp
                                                        WHERE bp.serv_id > 0
                    							) q1,
                    							(	WITH RECURSIVE button_parent(button_id, type_id, img, visible, activated, group_priority, position, payment_count, serv_id, importance, is_payout_service, is_excluded_from_cart) AS (
                    									values(@button_id,0,null,0,0,0,null,0,0,0,0,0) 
                    									union all
                    									SELECT 	sb1.button_id,
                    											sb1.type_id,
                    											sb1.univarsal_image img,
                    											1 as visible,			
                    											1 as activated,			
                    											max(s.group_priority) group_priority,
                    											max(s.position) position,
                    											max(sr.payment_count) payment_count,
                    											min((WITH RECURSIVE generation_buttons AS ( SELECT button_id,
                                                                                                         parent_button_id
                                                                                                    FROM SERVICES_BUTTONS
                                                                                                    WHERE button_id = sb1.button_id
                                                                                                    UNION ALL
                                                                                                    SELECT child.button_id,
                                                                                                         child.parent_button_id
                                                                                                    FROM SERVICES_BUTTONS child
                                                                                                    JOIN generation_buttons g
                                                                                                      ON g.button_id = child.parent_button_id
                                                                                                )
                                                                                                SELECT s.serv_id AS button_id
                                                                                                FROM generation_buttons g
                                                                                                JOIN SERVICES s ON s.button_id = g.button_id
                                                                                                WHERE s.group_priority >=0 AND s.in_technical_brake IS NOT 1 and {HasNoFlag("s.position", Position.hideServIfLastUsedButtonLevel)} {(includePayoutService ? string.Empty : "AND s.is_payout_service != 1")} {(isCart ? "AND (s.is_excluded_from_cart IS NULL OR s.is_excluded_from_cart != 1)" : string.Empty)})) serv_id,	                    									
                                                                min(s.importance) importance,
                                                                s.is_payout_service,
                                                                s.is_excluded_from_cart
                    									FROM   	SERVICES_BUTTONS sb1
                    									join 	button_parent bp on sb1.parent_button_id = bp.button_id
                    									left join SERVICES s on s.button_id = sb1.button_id and s.group_priority >=0  AND s.in_technical_brake IS NOT 1 and {HasNoFlag("s.position", Position.hideServIfLastUsedButtonLevel)}
                                                        {(includePayoutService ? string.Empty : "AND s.is_payout_service != 1")}
                                                        {(isCart ? "AND (s.is_excluded_from_cart IS NULL OR s.is_excluded_from_cart != 1)" : string.Empty)}
                                                        left join SERVICE_RATES sr on sr.service_id = s.serv_id
                    									group by sb1.button_id) 
                    									SELECT bp.* FROM button_parent bp
                                                        WHERE bp.serv_id > 0
                    							) q2
                    					where   q2.button_id <= q1.button_id
                    					GROUP BY q2.button_id
                    				) bt
                    		where	sb.parent_button_id = @button_id
                    		and		sb.button_id = bt.button_id
                            {(payMethodId != 0 ? $"AND EXISTS (SELECT com.serv_id FROM COMMISSIONS_EX com WHERE com.serv_id=bt.serv_id AND com.pay_method_id = {payMethodId} LIMIT 1)" : string.Empty)}
                            
                            )
                    ORDER BY ifnull(position & {16}, 0), ifnull(position & {8}, 0) desc, ifnull(group_priority, 0) desc, ifnull(payment_count, 0) desc, ifnull(importance, 999), ifnull(min_serv_id, 0)";

                    var definitions = new List<ServiceDefinition>();
                    // A set, so an image shared by several rows is requested only once.
                    var imageSet = new HashSet<int>();

                    // Command and reader are disposed before conversion starts, so no reader is
                    // open while ServiceDefinitionsToServicesList runs.
                    using (var cmd = new SQLiteCommand(serviceWithOutHiddeQuery, Connection))
                    {
                        // Only @button_id is bound as a parameter; payMethodId is written into the
                        // SQL text as an integer.
                        cmd.Parameters.AddWithValue("@button_id", buttonId);

                        using (var reader = cmd.ExecuteReader())
                            while (reader.Read())
                            {
                                // is_button tells the two union branches apart: 0 for service
                                // rows, 1 for child-button rows.
                                var buttonType = reader.SafeValue<int>("is_button") == 1;
                                var id = reader.SafeValue<int>("id");
                                // Service rows take SERVICES.activated; button rows always report
                                // 1 from the recursive query, so child buttons come out active.
                                var count = reader.SafeValue<int>("active_count") > 0;
                                // Only button rows can carry an image; service rows select null
                                // and add nothing to imageSet.
                                var img = reader.SafeValue<int?>("img");
                                if (img.HasValue) imageSet.Add(img.Value);

                                ServiceDefinition sd;

                                // A child button whose type_id is not 1 is shown as a single
                                // service: its Id becomes min_serv_id, the qualifying service
                                // found in its subtree. Example: button 40 of type 2 whose subtree
                                // holds service 812 yields Id 812 with IsButton false. Service
                                // rows always have button_type 1 and take the else branch.
                                if (buttonType && reader.SafeValue<int>("visible") == 1 && reader.SafeValue<int>("button_type") != 1)
                                {
                                    sd = new ServiceDefinition
                                    {
                                        Id = reader.SafeValue<int>("min_serv_id"),
                                        IsButton = false,
                                        IsActive = count,
                                        ImageId = img,
                                        IsPayout = reader.SafeValue<bool>("is_payout_service"),
                                        IsExcludedFromCart = reader.SafeValue<bool?>("is_excluded_from_cart")
                                    };
                                }
                                else
                                {
                                    // Service rows keep their serv_id, and buttons of type 1 keep
                                    // their button id and stay buttons.
                                    sd = new ServiceDefinition
                                    {
                                        Id = id,
                                        IsButton = buttonType,
                                        IsActive = count,
                                        ImageId = img,
                                        IsPayout = reader.SafeValue<bool>("is_payout_service"),
                                        IsExcludedFromCart = reader.SafeValue<bool?>("is_excluded_from_cart")
                                    };
                                }
                                definitions.Add(sd);
                            }
                    }

                    // FullInfo is false, so the converter builds light Service and ButtonInfo
                    // objects from these definitions instead of loading each record.
                    return ServiceDefinitionsToServicesList(definitions, imageSet, withoutPayMethodId, false, includePayoutService, enablePayoutService, isCart);
                });
            }
        }

        /// <summary>
        /// The key is the getter's own method name plus "()", so every read shares one cache entry,
        /// with the same 720 lifetime as GetServicesForButton.
        /// </summary>
        public List<ServicesGroup> Groups => ServicesCacheManager.GetCache($"{MethodBase.GetCurrentMethod().Name}()", () =>
        {
            var groups = new List<ServicesGroup>();
            // Errors are caught and logged as Fatal, so the factory still returns a list: empty,
            // or holding the groups read before the failure.
            try
            {
                ExecuteWithExceptionHandler(() =>
                {
                    // Only this read holds _locker while its reader is open. Groups with is_hidden
                    // 1 are skipped, and so are groups whose is_hidden is NULL, since NULL <> 1 is
                    // not true in SQL.
                    lock (_locker)
                        using (var cmd = new SQLiteCommand("SELECT * FROM SERVICE_GROUPS WHERE is_hidden <> 1 ORDER by group_id ASC", Connection))
                        using (var reader = cmd.ExecuteReader())
                            while (reader.Read())
                            {
                                var group = new ServicesGroup
                                {
                                    GroupID = reader.SafeValue<int>("group_id"),
                                    GroupName = reader.SafeValue<string>("group_name"),
                                    GroupDescription = reader.SafeValue<string>("group_descr"),
                                    DetailsForCheckingDuplicates = reader.SafeValue<string>("details_for_checking_duplicates")
                                };
                                groups.Add(group);
                            }
                });
            }
            catch (Exception e)
            {
                Logger.Fatal(e.Message);
            }

            return groups;
        }, 12 * 60);

        /// <summary>
        /// Maps each service id to its service_hash. Nothing is cached, so each access reads the
        /// whole SERVICES table again.
        /// </summary>
        public Dictionary<int, string> ExistingServices
        {
            get
            {
                return ExecuteWithExceptionHandler(() =>
                {
                    var result = new Dictionary<int, string>();
                    using (var cmd = new SQLiteCommand("SELECT s.serv_id, service_hash FROM SERVICES s", Connection))
                    using (var reader = cmd.ExecuteReader())
                        while (reader.Read())
                        {
                            var serviceId = reader.SafeValue<int>("serv_id");
                            var serviceHash = reader.SafeValue<string>("service_hash");
                            // Dictionary.Add throws on a repeated key, so two rows with the same
                            // serv_id would make the whole read fail.
                            result.Add(serviceId, serviceHash);
                        }
                    return result;
                });
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Turns definitions into ServiceInfo objects and sets IsEnabled. withoutPayMethod names a
        /// payment method to ignore when judging whether a service can still be paid, and 0 skips
        /// that check for services. FullInfo loads full records through GetButtonInfo and
        /// GetServiceInfo instead of the light objects built from the definition.
        /// </summary>
        private List<ServiceInfo> ServiceDefinitionsToServicesList(ICollection<ServiceDefinition> list, IEnumerable<int> imageSet, int withoutPayMethod = 0, bool FullInfo = false, bool includePayoutService = false, bool enablePayoutService = false, bool isCart = false)
        {
            // One GetMultimedias call covers all images; the set is copied into an array first.
            var imageTable = GetMultimedias(imageSet.ToArray());

            var result = new List<ServiceInfo>(list.Count);
            //posPayMethod необходим для отображения услуги которая доступна по платежному методу ассоциированному с данной точкой. 
            var posPayMethod = GetKioskProperty(KioskPropertyKeys.PosPaymentMethod).GetValueOrDefault<int>(0);
            // One ServiceInfo per definition, added in input order, so the query's ORDER BY is the
            // final order.
            foreach (var def in list)
            {
                ServiceInfo item1;

                if (def.IsButton)
                {
                    // In light mode the button image is looked up in imageTable by ImageId, using
                    // key 0 when the definition has none.
                    if (FullInfo)
                    {
                        item1 = new ServiceInfo();
                        item1.ButtonInfo = GetButtonInfo(def.Id);
                    }
                    else
                        item1 = new ServiceInfo { ButtonInfo = new ButtonInfo { ID = def.Id, Activated = def.IsActive, UniversalImage = imageTable.SafeValue(def.ImageId.GetValueOrDefault()) } };

                    // Every button, however it was built, gets IsEnabled from GetIsEnabledButton
                    // with the same withoutPayMethod.
                    item1.IsEnabled = GetIsEnabledButton(def.Id, withoutPayMethod);
                }
                else
                {
                    if (FullInfo)
                        item1 = GetServiceInfo(def.Id);
                    else
                        item1 = new ServiceInfo { Service = new Service { ServiceID = def.Id, Activated = def.IsActive, IsPayoutService = def.IsPayout, IsExcludedFromCart = def.IsExcludedFromCart } };

                    // With withoutPayMethod 0, a service keeps the IsEnabled it was built with,
                    // apart from the payout rule below.
                    if (withoutPayMethod != 0)
                    {
                        // A payout service is disabled outright when withoutPayMethod is 1,
                        // without looking at commissions.
                        if (item1?.Service?.IsPayoutService == true && 1 == withoutPayMethod)
                        {
                            item1.IsEnabled = false;
                        }
                        else
                        {
                            // Commissions come from the in-memory ServiceDictionary keyed by
                            // item1.ID, not from COMMISSIONS_EX. A missing entry leaves
                            // commissions null, which gives false below.
                            var commissions = ServiceDictionary.ServicesCommissions.SafeValue(item1.ID);
                            var posType = PaymentMethodTypes.POS.GetId();
                            // Enabled if at least one commission's method differs from
                            // withoutPayMethod and is not a POS-type method other than the kiosk's
                            // posPayMethod. Example: with withoutPayMethod 3, posPayMethod 5 and
                            // commissions on methods 3 and 7, where 7 is POS-type, the result is
                            // false. Adding a commission on POS method 5 makes it true.
                            item1.IsEnabled = commissions != null && commissions.Any(x =>
                                                  !(x.PaymentMethod.PayMethodType() == posType
                                                    && posPayMethod != x.PaymentMethod)
                                                  && x.PaymentMethod != withoutPayMethod);
                        }
                    }
                }

                // Runs after both branches. When enablePayoutService is false, every payout
                // service ends disabled, overriding the commission result.
                if (item1.Service?.IsPayoutService == true && !enablePayoutService)
                {
                    item1.IsEnabled = enablePayoutService;
                }

                result.Add(item1);
            }

            return result;
        }

        /// <summary>
        /// Appends every COMMISSIONS_EX row of the service to srvInfo.PayCommissions. The list is
        /// not cleared first, so a second call adds the same rows again. A null srvInfo or Service
        /// does nothing.
        /// </summary>
        private void LoadPayCommissions(ServiceInfo srvInfo)
        {
            if (srvInfo != null && srvInfo.Service != null)
            {
                // amount_to IS NULL evaluates to 0 or 1, so rows with an amount_to come first in
                // ascending order and NULL ones last: 500, NULL, 100 come out as 100, 500, NULL.
                using (var comm = new SQLiteCommand("SELECT * FROM COMMISSIONS_EX WHERE (serv_id = @serv_id) ORDER BY amount_to IS NULL, amount_to ", Connection))
                {
                    comm.Parameters.Add("@serv_id", DbType.Int32);
                    // The parameter is typed Int32 before its value is set.
                    comm.Parameters["@serv_id"].Value = srvInfo.Service.ServiceID;

                    using (var commReader = comm.ExecuteReader())
                    {
                        // An empty result leaves PayCommissions as it was.
                        if (commReader.HasRows)
                        {
                            while (commReader.Read())
                            {
                                // All fields except comm_id and pay_method_id are read as nullable
                                // types, so dates, amount bounds, rates and rounding settings can
                                // stay null.
                                var payCom = new Commission
                                {
                                    CommissionID = commReader.SafeValue<int>("comm_id"),
                                    DateFrom = commReader.SafeValue<DateTime?>("date_from"),
                                    DateTo = commReader.SafeValue<DateTime?>("date_to"),
                                    TimeFrom = commReader.SafeValue<DateTime?>("time_from"),
                                    TimeTo = commReader.SafeValue<DateTime?>("time_to"),
                                    AmountFrom = commReader.SafeValue<decimal?>("amount_from"),
                                    AmountTo = commReader.SafeValue<decimal?>("amount_to"),
                                    CommissionRate = commReader.SafeValue<decimal?>("comm_rate"),
                                    CommissionSum = commReader.SafeValue<decimal?>("comm_sum"),
                                    CommissionMin = commReader.SafeValue<decimal?>("comm_min"),
                                    CommissionMax = commReader.SafeValue<decimal?>("comm_max"),
                                    RoundLeft = commReader.SafeValue<bool?>("round_left"),
                                    RoundRight = commReader.SafeValue<bool?>("round_right"),
                                    RoundGrain = commReader.SafeValue<decimal?>("round_grain"),
                                    PaymentMethod = commReader.SafeValue<int>("pay_method_id")
                                };

                                srvInfo.PayCommissions.Add(payCom);
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
