/*
 * Adds to the partial database layer a survey query that finds the questions attached to a user
 * group profile by joining the survey profile, profile-question link and question tables. Each
 * matching row is turned into a SurveyQuestion by ParseSurveyQuestion and streamed to the caller
 * as it is read.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Bills;
using Garvifen.BusinessObjects.Details;
using Garvifen.BusinessObjects.Devices;
using Garvifen.BusinessObjects.Exceptions;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Survey;
using Garvifen.BusinessObjects.User;
using Interfaces;
using Interfaces.DB;
using Garvifen.Terminal.Modules.Properties;

namespace Garvifen.Terminal.Modules
{
	internal partial class TerminalDbLayer : IDBServerAddressManager, IDBAuthorizeManager, IDbAdManager, IDBBillsManager,			 
		IDBButtonsManager, IDBCashSnapshotManager, IDBServiceCardManager, IDBCassetteManager, IDBCertificates,
		IDBKioskDeviceManager, IDBDetailsManager, IDBEventManager, IExecuteQuery, IDBKioskData, IDBKioskLockManager,
		IDBLanguageManager, IDBPaymentMethodManager, IDBLogsManager, IDBMultimediaManager, IDBPaymentContext, IDBPaymentManager,
        IDBAdvertisementManager, IDBDispenserManager, IDBPayoutManager, IDBRequestCacheManager, IRestoreDatabasePassword, IDBServiceManager, IDBStatisticManager,
		IDBSurveyManager, IDBTerminalEvaluations, IDBToDos, IDBTrafficManager, IDBUiResourcesManager, IDBUserManager, ITerminalDbLayer, IDBManager, IInitializable, IDBTerminalDataProvider, 
        IDBKioskEventManager,IDBSettingsConfig
	{


	    #region SURVEY

        /// <summary>
        /// Runs lazily as an iterator, so the query executes only when enumeration starts, and
        /// Connection must still be open then. The command and reader stay open until the caller
        /// finishes enumerating or disposes the enumerator.
        /// </summary>
        public IEnumerable<SurveyQuestion> GetQuestionsByUserGroupProfileId(int? userGroupProfileId)
        {
            // These checks run only in debug builds; release builds send the value to the query
            // unchecked.
            Debug.Assert(Connection != null, "Connection is not initialized");
            Debug.Assert(userGroupProfileId.HasValue);

            // The comma-joined tables filtered in the WHERE clause act as inner joins, so a
            // question linked to several survey profiles of the same group comes back once per
            // link. No ORDER BY is given, so row order is not fixed.
            const String cmdTxt = @"select sq.survey_question_id,
                                                        sq.question_text,
                                                        sq.answer_type,
                                                        sq.answer_method            
                                                          from SURVEY_PROFILES as sp,
                                                               SURVEY_PROFILE_QUESTIONS as spq,
                                                               SURVEY_QUESTIONS as sq
                                                          where sp.user_group_profile_id = @user_group_profile_id AND
                                                                spq.survey_profile_id = sp.survey_profile_id AND
                                                                sq.survey_question_id = spq.survey_question_id";

            using (var cmd = new SQLiteCommand(cmdTxt, Connection))
            {
                cmd.Parameters.AddWithValue("user_group_profile_id", userGroupProfileId);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // ParseSurveyQuestion reads the reader's current row, which holds the four
                        // selected columns.
                        yield return ParseSurveyQuestion(reader);
                    }
                }
            }
        }	  

	#endregion

    }
}
