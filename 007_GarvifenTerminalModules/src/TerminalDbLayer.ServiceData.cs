/*
 * Keeps the terminal's SQLite copy of the service catalogue in shape for the UI. It prunes
 * reference rows that no service uses and builds per-service parameter trees whose image
 * parameters point at local media files. It lists services for search, keeps the service-to-group
 * and button-to-service link tables and the technical-break flags up to date, and stores service
 * categories and kiosk setting changes. Every method shares the single `Connection`;
 * `ClearUnusedData` and `AddToKioskConfigSettings` also take `_locker`. The private link and
 * category writers run inside a transaction supplied by the caller, so their delete-then-insert
 * steps commit or roll back together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using log4net;
using LocalStorage;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Media;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.BusinessObjects.Survey;
using Garvifen.Terminal.Modules.Helper;
using Garvifen.Terminal.Modules.SealedData;
using Interfaces;
using Interfaces.ClientService.Data;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Utilities.ExtensionHelpers;
using Service = Garvifen.BusinessObjects.Service.Service;

namespace Garvifen.Terminal.Modules
{
    internal partial class TerminalDbLayer : IDBServerAddressManager, IDBAuthorizeManager, IDbAdManager, IDBBillsManager,
        IDBButtonsManager, IDBCashSnapshotManager, IDBServiceCardManager, IDBCassetteManager, IDBCertificates,
        IDBKioskDeviceManager, IDBDetailsManager, IDBEventManager, IExecuteQuery, IDBKioskData,
        IDBKioskLockManager, IDBLanguageManager, IDBPaymentMethodManager, IDBLogsManager, IDBMultimediaManager,
        IDBPaymentContext, IDBPaymentManager, IDBAdvertisementManager, IDBDispenserManager, IDBPayoutManager,
        IDBRequestCacheManager, IRestoreDatabasePassword, IDBServiceManager, IDBStatisticManager, IDBSurveyManager,
        IDBTerminalEvaluations, IDBToDos, IDBTrafficManager, IDBUiResourcesManager, IDBUserManager, ITerminalDbLayer,
        IDBManager, IInitializable, IDBTerminalDataProvider, IDBKioskEventManager,IDBSettingsConfig
    {
        /// <summary>
        /// Runs every cleanup statement under `_locker` and in one transaction, so other code
        /// holding the lock never sees a half-pruned catalogue. Currencies, providers and service
        /// categories that no `SERVICES` row references are deleted. Service groups are only
        /// hidden, never deleted.
        /// </summary>
        public void ClearUnusedData()
        {
            ExecuteWithExceptionHandler(() =>
            {
                lock (_locker)
                {
                    using (var transaction = Connection.BeginTransaction())
                    {
                        using (var command = new SQLiteCommand("DELETE FROM CURRENCIES where currency_id not in (SELECT currency_id FROM SERVICES)", Connection, transaction))
                            command.ExecuteNonQuery();

                        using (var command = new SQLiteCommand("DELETE FROM PROVIDERS where prov_id not in (SELECT prov_id FROM SERVICES)", Connection, transaction))
                            command.ExecuteNonQuery();

                        // Sets `is_hidden` on each group that has no service matching the
                        // `HasNoFlag` condition on `position` for `VisibleInList`. Groups that do
                        // have such a service are not touched here, so this statement never
                        // un-hides a group.
                        using (var command = new SQLiteCommand($"UPDATE SERVICE_GROUPS SET is_hidden = 1 WHERE group_id NOT IN (SELECT group_id FROM SERVICES s WHERE {HasNoFlag("s.position", Garvifen.BusinessObjects.Service.Position.VisibleInList)})", Connection, transaction))
                            command.ExecuteNonQuery();

                        using (var command = new SQLiteCommand("DELETE FROM SERVICE_CATEGORIES WHERE service_category_id not in (SELECT service_category_id FROM SERVICES)", Connection, transaction))
                            command.ExecuteNonQuery();

                        // Optional step: a link row is removed when either its service or its
                        // button no longer exists, because the two `NOT EXISTS` checks are joined
                        // with `OR`.
                        if (ClearUnusedServiceButtons)
                        {
                            using (var command = new SQLiteCommand(@"
                                DELETE FROM SERVICES_SERVICE_BUTTONTS AS sb
                                WHERE NOT EXISTS (
                                    SELECT 1
                                    FROM SERVICES s
                                    WHERE s.serv_id = sb.serv_id
                                )
                                OR NOT EXISTS (
                                    SELECT 1
                                    FROM SERVICES_BUTTONS b
                                    WHERE b.button_id = sb.button_id
                                );
                            ", Connection, transaction))
                                command.ExecuteNonQuery();
                        }

                        // Nothing is committed before this point. If any statement above throws,
                        // the transaction is disposed uncommitted and the whole cleanup rolls
                        // back.
                        transaction.CheckAndCommit();
                    }
                }
            });
        }

        /// <summary>
        /// Builds the result in three passes. It reads every parameter row ordered by service and
        /// parameter id, then swaps image ids for local file paths, then nests child parameters
        /// under their parents. The `LEFT JOIN` with `IS NOT 1` also keeps rows whose service is
        /// missing or whose flag is NULL; only services flagged as in technical break are left out.
        /// </summary>
        public IDictionary<int, IServiceParameter[]> ServiceDataDictionary
        {
            get
            {
                return ExecuteWithExceptionHandler(() =>
                {
                    // Used only as an ordered buffer, so the rows keep the `serv_id`,
                    // `page_param_id` order that the SQL produces.
                    var queue = new Queue<KeyValuePair<int, ServiceParameter>>();
                    using (var command = new SQLiteCommand(@"SELECT srp.[serv_id],
       srp.[page_param_id],
       srp.[parent_page_param_id],
       srp.[page_param_type],
       srp.[page_param_name],
       srp.[varchar_value],
       srp.[number_value]
FROM   service_params AS srp
LEFT JOIN SERVICES s
  ON srp.[serv_id] = s.serv_id
WHERE s.in_technical_brake IS NOT 1
ORDER  BY srp.[serv_id],
          srp.[page_param_id] ", Connection))
                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                        {
                            var servId = reader.SafeValue<int>("serv_id");
                            var serviceParameter = new ServiceParameter(reader);
                            queue.Enqueue(new KeyValuePair<int, ServiceParameter>(servId, serviceParameter));
                        }
                    // Gathers every image id first, so `GetMultimedias` is called once for the
                    // whole set rather than once per parameter.
                    var imagesId = queue.Where(o => o.Value.IsImage).Select(o => o.Value.ImageId).ToArray();
                    var multimedias = GetMultimedias(imagesId);

                    //Добавляем изображения
                    foreach (var valuePair in queue)
                    {
                        var currentData = valuePair.Value;
                        if (currentData.IsImage)
                        {
                            var image = multimedias.SafeValue(currentData.ImageId);
                            if (image != null)
                            {
                                // After this, an image parameter's `StringValue` holds the local
                                // path instead of whatever the row carried. Callers therefore read
                                // image parameters as file paths.
                                currentData.StringValue = image.LocalPath;
                            }
                            else
                            {
                                Logger.WarnFormat("Изображение {0} не найдено в БД", valuePair.Key);
                            }
                        }
                    }

                    // `GroupBy` keeps the order of both groups and elements, so each service's
                    // parameters are still in ascending `page_param_id` order when the tree is
                    // built.
                    var groupDictionary = queue.GroupBy(o => o.Key).ToDictionary(o => o.Key, s => s.Select(o => o.Value).ToArray());
                    var resultDic = new Dictionary<int, IServiceParameter[]>();
                    foreach (var groupData in groupDictionary)
                    {
                        // `dic` collects only top-level parameters, keyed by `ParameterId`.
                        // `deferred` counts how many parameters in a row were put back because
                        // their parent was not there yet.
                        var unsortedQueue = groupData.Value.ToQueue();
                        var dic = new Dictionary<int, ServiceParameter>();
                        var deferred = 0;

                        while (unsortedQueue.Count > 0)
                        {
                            var parameter = unsortedQueue.Dequeue();
                            // Parents are looked up only in `dic`, which holds top-level
                            // parameters. A parameter whose parent is itself a child never finds
                            // it and ends up among the leftovers.
                            if (parameter.ParentParameterId.HasValue)
                            {
                                var parent = dic.SafeValue(parameter.ParentParameterId.Value);
                                if (parent != null)
                                {
                                    parent.InnerParameters.Add(parameter);
                                    // Any attachment counts as progress, so the deferral count
                                    // starts over and the deferred items get another full pass.
                                    deferred = 0;
                                    continue;
                                }
                                // Handles a child whose parent comes later in the queue. Take
                                // queue [5→10, 10]: 5 is re-queued (deferred 1, count 2), then
                                // root 10 is stored and deferred resets to 0, and finally 5
                                // attaches to 10.
                                unsortedQueue.Enqueue(parameter);
                                // Leftover children whose parent never appeared are dropped here,
                                // once a full pass over the queue attaches nothing. For example,
                                // with a root 10 and children 11→10 and 12→99,
                                // 11 attaches to 10 and 12 is discarded.
                                if (++deferred >= unsortedQueue.Count)
                                    break;
                            }
                            else
                            {
                                // If two top-level parameters share an id, the later one replaces
                                // the earlier one, together with any children already attached to
                                // it.
                                dic[parameter.ParameterId] = parameter;
                                deferred = 0;
                            }
                        }

                        // A service whose rows were all dropped children still gets an entry,
                        // holding an empty array.
                        resultDic.Add(groupData.Key, dic.Select(o => o.Value).Cast<IServiceParameter>().ToArray());
                    }
                    return resultDic;
                });
            }
        }

        /// <summary>
        /// Builds the SQL by concatenation. A `payMethodId` of 0 drops the commission filter; any
        /// other value keeps only services with at least one `COMMISSIONS_EX` row for that method.
        /// With `isCart`, services whose `is_excluded_from_cart` is 1 are left out, while NULL
        /// counts as included.
        /// </summary>
        public List<ServiceInfo> GetServicesForSearch(int payMethodId, bool isCart = false)
        {
            return ExecuteWithExceptionHandler(() =>
            {
                string getLastUpdateTimeCommandText = @"select 	s.serv_id, 
                                       	            s.search_keys,
                                       	            ifnull(sr.payment_count,0) payment_count
                                           from   	services s
                                           left outer join service_rates sr on s.serv_id = sr.service_id
                                           where  	s.activated = 1
                                           and    	" + HasNoFlag("s.position", Garvifen.BusinessObjects.Service.Position.VisibleInList) + @"
                                           AND      s.in_technical_brake IS NOT 1
                                            " + (payMethodId != 0 ? $"AND EXISTS (SELECT com.serv_id FROM COMMISSIONS_EX com WHERE com.serv_id=s.serv_id AND com.pay_method_id = {payMethodId} LIMIT 1)" : string.Empty) + @"
                                            " + (isCart ? "AND (s.is_excluded_from_cart IS NULL OR s.is_excluded_from_cart != 1)" : string.Empty);

                List<ServiceInfo> result = new List<ServiceInfo>();
                using (var command = new SQLiteCommand(getLastUpdateTimeCommandText, Connection))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        // Only id, search keys and payment count are filled in. `Activated` is set
                        // to true because the query already limits rows to `activated = 1`, and a
                        // service with no `service_rates` row gets 0 from `ifnull`.
                        var serv = new ServiceInfo
                        {
                            Service = new Service
                            {
                                ServiceID = reader.SafeValue<int>("serv_id"),
                                SearchKeys = reader.SafeValue<string>("search_keys"),
                                Activated = true
                            },
                            PaymentCount = reader.SafeValue<int>("payment_count")
                        };
                        result.Add(serv);
                    }
                return result;
            });
        }

        /// <summary>
        /// Returns true if any commission row has a different payment method. Because of `IS NOT`,
        /// rows whose `pay_method_id` is NULL also count. For example, rows with methods {1, 2} and
        /// argument 1 give a count of 1, so the result is true.
        /// </summary>
        public bool ContainsPaymentMethodsExcept(int paymentMethodId)
        {
            return ExecuteWithExceptionHandler(() =>
            {
                using (var command = new SQLiteCommand($@"SELECT COUNT(comm_id)
                               FROM COMMISSIONS_EX
                               WHERE pay_method_id IS NOT {paymentMethodId}
                              ", Connection))
                {
                    var countValue = command.ExecuteScalar().SafeObjValue<int>();
                    return countValue > 0;
                }
            });
        }

        /// <summary>
        /// Runs with no lock and no exception wrapper, so query errors reach the caller. Groups
        /// come back in ascending `group_id` order.
        /// </summary>
        public List<ServicesGroup> GetServicesGroupsForService(int serviceId)
        {
            List<ServicesGroup> result = new List<ServicesGroup>();

            using (var command = new SQLiteCommand(@"SELECT ssg.* FROM SERVICES_SERVICE_GROUPS sg LEFT JOIN SERVICE_GROUPS ssg ON sg.group_id = ssg.group_id WHERE sg.serv_id = @serv_id ORDER BY sg.group_id ASC ", Connection))
            {
                command.Parameters.Add("@serv_id", DbType.Int32);
                command.Parameters["@serv_id"].Value = serviceId;

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(
                            new ServicesGroup
                            {
                                GroupID = reader.SafeValue<int>("group_id"),
                                GroupName = reader.SafeValue<string>("group_name"),
                                GroupDescription = reader.SafeValue<string>("group_descr"),
                                DetailsForCheckingDuplicates = reader.SafeValue<string>("details_for_checking_duplicates"),
                            });
                    }
                }
            }
            return result;
        }

        public void UpdateServicesGroupsForService(int servId, IEnumerable<ServicesGroup> servicesGroups)
        {
            // Convenience overload: passes only the group ids on to the id-based version.
            UpdateServicesGroupsForService(servId, servicesGroups.Select(x => x.GroupID));
        }

        /// <summary>
        /// Opens its own transaction, so the delete and the re-inserts done by the private overload
        /// are applied together or not at all.
        /// </summary>
        public void UpdateServicesGroupsForService(int servId, IEnumerable<int> servicesGroupsIds)
        {
            using (var transaction = Connection.BeginTransaction())
            {
                UpdateServicesGroupsForService(transaction, servId, servicesGroupsIds);
                transaction.CheckAndCommit();
            }
        }

        /// <summary>
        /// Replaces a service's group links outright: every existing link for `servId` is deleted
        /// first. A null or empty sequence therefore leaves the service with no groups.
        /// </summary>
        private void UpdateServicesGroupsForService(SQLiteTransaction transaction, int servId, IEnumerable<int> servicesGroupsIds)
        {
            using (var command = new SQLiteCommand(@"DELETE FROM SERVICES_SERVICE_GROUPS WHERE serv_id = @serv_id", Connection, transaction))
            {
                command.Parameters.AddWithValue("@serv_id", servId);
                command.ExecuteNonQuery();
            }

            if (servicesGroupsIds != null)
            {
                foreach (int servicesGroupsId in servicesGroupsIds)
                {
                    // Each group id gets its own command with freshly bound parameters. All of
                    // them run inside the caller's transaction.
                    using (var command = new SQLiteCommand(@"REPLACE INTO SERVICES_SERVICE_GROUPS (serv_id, group_id) VALUES (@serv_id, @group_id)", Connection, transaction))
                    {
                        command.Parameters.Add("@serv_id", DbType.Int32);
                        command.Parameters["@serv_id"].Value = servId;
                        command.Parameters.Add("@group_id", DbType.Int32);
                        command.Parameters["@group_id"].Value = servicesGroupsId;
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the service-group writer, keyed by button instead. Every link for `buttonId` is
        /// deleted, then one row is written per service id, and a null list just clears the button.
        /// </summary>
        private void UpdateServicesServiceButtons(SQLiteTransaction transaction, int buttonId, IEnumerable<int> servicesIds)
        {
            using (var command = new SQLiteCommand(@"DELETE FROM SERVICES_SERVICE_BUTTONTS WHERE button_id = @button_id", Connection, transaction))
            {
                command.Parameters.AddWithValue("@button_id", buttonId);
                command.ExecuteNonQuery();
            }

            if (servicesIds != null)
            {
                foreach (int serviceId in servicesIds)
                {
                    using (var command = new SQLiteCommand(@"REPLACE INTO SERVICES_SERVICE_BUTTONTS (serv_id, button_id) VALUES (@serv_id, @button_id)", Connection, transaction))
                    {
                        command.Parameters.Add("@button_id", DbType.Int32);
                        command.Parameters["@button_id"].Value = buttonId;
                        command.Parameters.Add("@serv_id", DbType.Int32);
                        command.Parameters["@serv_id"].Value = serviceId;
                        command.ExecuteNonQuery();
                    }
                }
            }


        }

        /// <summary>
        /// A second search list with different filters from `GetServicesForSearch`. It leaves out
        /// services with `group_priority` of -2, applies no technical-break, payment-method or cart
        /// filter, and runs without the exception wrapper.
        /// </summary>
        public List<ServiceInfo> ServicesForSearch
        {
            get
            {

                string getLastUpdateTimeCommandText = @"select 	s.serv_id, 
                                       	        s.search_keys,
                                       	        ifnull(sr.payment_count,0) payment_count
                                       from   	services s
                                       left outer join service_rates sr on s.serv_id = sr.service_id
                                       where  	s.activated = 1
                                       and    	s.group_priority != -2
                                       and    	" + HasNoFlag("s.position", Garvifen.BusinessObjects.Service.Position.VisibleInList);

                List<ServiceInfo> result = new List<ServiceInfo>();

                using (var command = new SQLiteCommand(getLastUpdateTimeCommandText, Connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(new ServiceInfo
                            {
                                Service = new Service
                                {
                                    ServiceID = reader.SafeValue<int>("serv_id"),
                                    SearchKeys = reader.SafeValue<string>("search_keys"),
                                    Activated = true
                                },
                                PaymentCount = reader.SafeValue<int>("payment_count")
                            });
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Syncs the flag in two statements that are not wrapped in a transaction. Example: flagged
        /// {1,2} and input {2,3}. The first statement clears 1 and leaves 2; the second sets 2 and
        /// 3. With a null or empty input, the first statement clears every flag and the second is
        /// skipped.
        /// </summary>
        public void UpdateServicesInTechnicalBrake(IEnumerable<ServiceTechnicalBreak> servicesTechnicalBreak)
        {
            ExecuteWithExceptionHandler(() =>
            {
                var serviceIds = servicesTechnicalBreak?.Select(x => x.ServiceId);
                // Resets the flag to NULL rather than 0. This matches the `IS NOT 1` tests used by
                // the read queries, which treat NULL as not in technical break.
                using (var updateCommand = new SQLiteCommand("UPDATE SERVICES SET in_technical_brake = NULL WHERE in_technical_brake = 1 " +
                                                            $"{(serviceIds != null && serviceIds.Any() ? "AND serv_id NOT IN (" + serviceIds.AggregatedStringWithSeparator(",") + ")" : string.Empty)}"
                    , Connection))
                {
                    updateCommand.ExecuteNonQuery();
                }

                if (serviceIds != null && serviceIds.Any())
                {
                    using (var addCommand = new SQLiteCommand("UPDATE SERVICES SET in_technical_brake = 1 WHERE serv_id IN (" + serviceIds.AggregatedStringWithSeparator(",") + ")"
                    , Connection))
                    {
                        addCommand.ExecuteNonQuery();
                    }
                }
            });
        }

        /// <summary>
        /// Returns only ids with the flag equal to 1. A `serv_id` that reads as 0 is skipped.
        /// </summary>
        public IEnumerable<int> GetServicesInTechnicalBrake()
        {
            return ExecuteWithExceptionHandler(() =>
            {
                List<int> result = new List<int>();

                using (var command = new SQLiteCommand("SELECT serv_id FROM SERVICES WHERE in_technical_brake = 1 ", Connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var servId = reader.SafeValue<int>("serv_id");
                        if (servId != default)
                            result.Add(servId);
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// Does nothing for a null category, so callers can pass one unchecked. `REPLACE INTO`
        /// writes the row under `service_category_id`. Null name, common category id or payment
        /// count are stored as database NULL.
        /// </summary>
        private void UpdateServiceCategories(SQLiteTransaction transaction, ServiceCategory category)
        {
            if (category == null)
            {
                return;
            }
            using (var command = new SQLiteCommand(@"REPLACE INTO SERVICE_CATEGORIES (service_category_id, service_category_name, common_service_category_id, fm_payments_count) VALUES (@service_category_id, @service_category_name, @common_service_category_id, @fm_payments_count)", Connection, transaction))
            {
                command.Parameters.Add("@service_category_id", DbType.Int32);
                command.Parameters["@service_category_id"].Value = category.ServiceCategoryId;
                command.Parameters.Add("@service_category_name", DbType.String);
                command.Parameters["@service_category_name"].Value = (object)category.ServiceCategoryName ?? DBNull.Value;
                command.Parameters.Add("@common_service_category_id", DbType.Int32);
                command.Parameters["@common_service_category_id"].Value = category.CommonServiceCategoryId ?? (object)DBNull.Value;
                command.Parameters.Add("@fm_payments_count", DbType.Int32);
                command.Parameters["@fm_payments_count"].Value = category.FMPaymentsCount ?? (object)DBNull.Value;
                command.ExecuteNonQuery();
            }

        }
        /// <summary>
        /// Appends a new row on every call instead of updating an existing setting, so the table
        /// builds up a history of changes. Each row is stamped with local `DateTime.Now` and the
        /// optional user id. The lock serialises it with other locked writes on the shared
        /// connection.
        /// </summary>
        public void AddToKioskConfigSettings(string settingName, string settingValue, int? userId = null)
        {
            lock (_locker)
            {
                const string updateSQL = @"INSERT INTO KIOSK_CONFIG_SETTINGS (setting_name, setting_value, change_date,user_id) VALUES (@setting_name, @setting_value, @change_date,@user_id)";
                using (var command = new SQLiteCommand(updateSQL, Connection))
                {
                    command.Parameters.Add("@setting_name", DbType.String);
                    command.Parameters["@setting_name"].Value = settingName;
                    command.Parameters.Add("@setting_value", DbType.String);
                    command.Parameters["@setting_value"].Value = settingValue;
                    command.Parameters.Add("@change_date", DbType.DateTime);
                    command.Parameters["@change_date"].Value = DateTime.Now;
                    command.Parameters.Add("@user_id", DbType.Int64);
                    command.Parameters["@user_id"].Value = userId;
                    command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Uses the enum member's name as the setting name, then stores the value through the
        /// string overload.
        /// </summary>
        public void AddToKioskConfigSettings(KioskConfigParameters parameter, string settingValue, int? userId = null)
        {
            AddToKioskConfigSettings(parameter.ToString(), settingValue, userId);
        }
    }
}
