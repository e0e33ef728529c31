/*
 * Answers service and button questions from SQLite, mostly through ServicesCacheManager so that
 * repeated calls skip the database. Dependencies and two kiosk settings are resolved on first use
 * and kept in fields for the life of the instance. GetButtonInfo is the shared loader:
 * ButtonInfoToShow and GetTopButtonForButton each find a button id with their own query and then
 * pass it to GetButtonInfo. HasNoFlag supplies the SQL condition that several queries use to leave
 * out invisible services.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

using log4net;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Media;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Payouts;
using Garvifen.BusinessObjects.Service;
using Garvifen.Terminal.Modules.Helper;
using Utilities.ExtensionHelpers;
using Interfaces.DB.Enums;

namespace Garvifen.Terminal.Modules
{
    partial class TerminalDbLayer
    {
        /// <summary>
        /// Resolved on first access and kept in the field afterwards.
        /// </summary>
        public Interfaces.IServiceDictionary ServiceDictionary =>
            _serviceDictionary ?? (_serviceDictionary = Utilities.DependencyManager.Resolve<Interfaces.IServiceDictionary>());

        private Interfaces.DB.IDBKioskData KioskData =>
            kioskData ?? (kioskData = Utilities.DependencyManager.Resolve<Interfaces.DB.IDBKioskData>());

        /// <summary>
        /// The kiosk property is read once with -1 given as the default, and the value is then
        /// cached, so later changes to the property are not seen by this instance.
        /// </summary>
        public int ServiceSearchPriorityModeViaNfc =>
            _serviceSearchPriorityModeViaNfc ?? (_serviceSearchPriorityModeViaNfc = 
                                                     KioskData.GetKioskProperty(KioskPropertyKeys
                                                         .ServiceSearchPriorityMode)
                                                     .GetValueOrDefault<int>(-1)).Value;

        /// <summary>
        /// True only when the stored property is exactly "1". The value is cached after the first
        /// read.
        /// </summary>
        public bool ClearUnusedServiceButtons =>
            _clearUnusedServiceButtons ?? (_clearUnusedServiceButtons =
                KioskData.GetKioskProperty(KioskPropertyKeys.ClearUnusedServiceButtons) ==
                "1").Value;

        /// <summary>
        /// The cache key joins the method name and the id, for example "ParentButtonId(5)". The
        /// query returns null both for an unknown button and for a top-level button.
        /// </summary>
        public int? ParentButtonId(int buttonId) =>
            ServicesCacheManager.GetCacheNullableValue<int>(
                $"{System.Reflection.MethodBase.GetCurrentMethod().Name}({buttonId})",
                ()=>
                    ExecuteWithExceptionHandler(() => 
                    {
                        using (var cmd = new SQLiteCommand(
                            @"SELECT sb.parent_button_id from SERVICES_BUTTONS sb where sb.button_id = @button_id and sb.parent_button_id is not null",
                            Connection))
                        {
                            cmd.Parameters.AddWithValue("@button_id",buttonId);
 
                            using(var dr = cmd.ExecuteReader())
                            {
                                if(dr.HasRows)
                                {
                                    dr.Read();
                                    return dr.SafeValue<int?>("parent_button_id");
                                }
                            }
                        }
                        return null;
                    }),
                expirationTimeout:720);


        /// <summary>
        /// Возвращает true если есть оффлайновые услуги на терминале
        /// </summary>
        /// <returns></returns>
        public bool HasOfflineServices => ServicesCacheManager.GetCacheValue(
            System.Reflection.MethodBase.GetCurrentMethod()?.Name ?? "",
            () =>
            {
                // LIMIT 1 stops the search at the first service that has offline validation and is
                // not flagged invisible.
                var sql = @"SELECT 1 AS result FROM SERVICES s WHERE s.online_validation = 0 " +
                    $"     AND {HasNoFlag("s.position", BusinessObjects.Service.Position.invisible)} LIMIT 1";

                using (var cmd = new SQLiteCommand(sql, Connection))
                {
                    using (var dr = cmd.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            dr.Read();
                            var result = dr.SafeValue<bool?>("result");
                            return result.GetValueOrDefault();
                        }
                    }
                }

                // No such service was found.
                return false;
            },
            expirationTimeout: 720);

        ///<summary>
        /// Возвращает <see cref="ButtonInfo"/> для кнопки из БД по её коду <paramref name="idButton"/>
        ///</summary>
        /// <param name="idButton"></param>
        public ButtonInfo GetButtonInfo(int idButton) =>
            ServicesCacheManager.GetCache<ButtonInfo>(
                $"{System.Reflection.MethodBase.GetCurrentMethod()?.Name}({idButton})",
                () =>
                {
                    try
                    {            
                        // The query aggregates with MAX and has no GROUP BY, so SQLite always
                        // returns one row, even for an unknown button id. A NULL group_id is how a
                        // missing button shows up, and it leaves the result null.
                        return ExecuteWithExceptionHandler(() => 
                        {
                            ButtonInfo button = null;
                            using (var cmd = new SQLiteCommand(@"
                            SELECT sb.[group_id],         
                                   sb.[name], 	    
                                   sb.type_id,        
                                   1 AS activated_count,
	   
                                   sb.[activated], 	   
                                   sb.[univarsal_image], 	   
                                   sb.[top_button_image],
                                   sb.[lang_dict_id],
                                   MAX(CASE WHEN ld.lang_id = 1 THEN ld.value END) AS ua_value,
                                   MAX(CASE WHEN ld.lang_id = 2 THEN ld.value END) AS ru_value,
                                   MAX(CASE WHEN ld.lang_id = 3 THEN ld.value END) AS en_value
                            FROM  SERVICES_BUTTONS sb
                            LEFT JOIN LANGUAGES_DICTONARY ld
                                   ON ld.lang_dict_id = sb.lang_dict_id
                            WHERE sb.[button_id] = @button_id
                        ", Connection))
                            {
                                // Each lang_id among 1, 2 and 3 is folded into its own column:
                                // ua_value, ru_value and en_value.
                                cmd.Parameters.Add("@button_id", DbType.Int32).Value = idButton;

                                using (var dr = cmd.ExecuteReader())
                                    if (dr.HasRows && dr.Read())
                                        if (dr.SafeValue<int?>("group_id") != null)
                                        {
                                            int? universalImageId = dr.SafeValue<int?>("univarsal_image");
                                            int? topButtonImageId = dr.SafeValue<int?>("top_button_image");

                                            // Images are loaded through GetMultimedia only when
                                            // their id is present.
                                            button = new ButtonInfo()
                                            {
                                                ID = idButton,
                                                GroupId = dr.SafeValue<int>("group_id"),
                                                Name = dr.SafeValue<string>("name"),
                                                Activated = dr.SafeValue<int>("activated") != 0,
                                                TypeID = dr.SafeValue<int>("type_id"),
                                                UniversalImage = universalImageId == null ? null : GetMultimedia(universalImageId.Value),
                                                TopButtonImage = topButtonImageId == null ? null : GetMultimedia(topButtonImageId.Value),
                                            };

                                            var langId = dr.SafeValue<int?>("lang_dict_id");
                                            if (langId != null)
                                            {
                                                button.Language = new ServiceLanguageDictionaryParam()
                                                {
                                                    LanguageId = langId.Value,
                                                    UaLanguage = dr.SafeValue<string>("ua_value"),
                                                    RuLanguage = dr.SafeValue<string>("ru_value"),
                                                    EnLanguage = dr.SafeValue<string>("en_value"),
                                                };
                                            }
                                        }
                            }

                            return button;
                        });
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message, ex);
                        throw;
                    }
                },
                expirationTimeout: 720
            );

        /// <summary>
        /// Builds a SQL condition that is true when the column is NULL or lacks the position bit.
        /// For example, the column "s.position" becomes "(s.position is null or s.position &amp; N
        /// = 0)", where N is the enum's integer value.
        /// </summary>
        private static string HasNoFlag(string filedName, BusinessObjects.Service.Position position) =>
            $"({filedName} is null or {filedName} & {(int)position} = 0)";

        ///<summary>
        /// Возвращает <see cref="ButtonInfo"/> для кнопки из БД которая должна отображатся в группе категории <paramref name="servId"/>
        ///</summary>
        /// <param name="servId"></param>
        public ButtonInfo ButtonInfoToShow(int servId)
        {
            try
            {
                // The self-join counts the visible services that share servId's button and do not
                // have group_priority -2. count(*) without GROUP BY yields one row even when
                // servId is unknown, and the count is then 0.
                var sql = $@"SELECT 	s2.[button_id], 
                                count(*) count
                      FROM	    SERVICES s1,
                      		    SERVICES s2
                      WHERE 	s1.button_id = s2.button_id
                      AND		s1.serv_id = @serv_id
                      AND		s2.group_priority != -2
                      AND		{HasNoFlag("s2.position", BusinessObjects.Service.Position.invisible)}";

                using(var cmd = new SQLiteCommand(sql, Connection))
                {
                    cmd.Parameters.AddWithValue("@serv_id", servId);
                    using(var dr = cmd.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            dr.Read();
                            // The button is returned only when it groups more than one service.
                            // For example, a count of 3 returns the button, while a count of 1 or
                            // 0 returns null.
                            if (dr.SafeValue<int>("count") > 1)
                            {
                                var buttonId = dr.SafeValue<int>("button_id");
                                return GetButtonInfo(buttonId);
                            }
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                throw;
            }
        }

        public ButtonInfo GetTopButtonForButton(int buttonId)
        {
            try
            {
                // Walks up the parent_button_id chain from the given button and keeps the row that
                // has no parent. For a chain 7 → 4 → 1, the result is 1. A button that has no
                // parent returns itself.
                const string sql = @"WITH RECURSIVE buttons AS (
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
                    FROM buttons
                    WHERE parent_button_id IS NULL";

                using (var cmd = new SQLiteCommand(sql, Connection))
                {
                    cmd.Parameters.AddWithValue("@button_id", buttonId);
                    using (var dr = cmd.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            dr.Read();
                            var id =dr.SafeValue<int?>("button_id");
                            if (id != null)
                            {
                                return GetButtonInfo((int)id);
                            }
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                throw;
            }
        }


    }
}
