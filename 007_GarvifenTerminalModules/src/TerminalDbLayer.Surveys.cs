/*
 * Stores the terminal's service click statistics, survey definitions and answers, and customer
 * ratings in SQLite over the shared Connection. UpdateSurveyProfile replaces survey definitions as
 * a whole: it clears and refills profiles, questions with their answers, and profile-to-question
 * links inside one transaction under _locker. At run time, a user group and a session guid pick
 * the next entry question, and each vote is stored with that session guid plus a fresh per-row
 * guid. Unsent votes and ratings are read, then marked as sent by their keys, and sent votes are
 * later purged by age. _terminalEvaluationsLocker keeps the rating read and rating mark steps from
 * running at the same time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Interfaces;
using Interfaces.DB;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.BusinessObjects.Survey;
using Garvifen.BusinessObjects.СustomerRatings;
using Garvifen.Terminal.Modules.Helper;
using Utilities.ExtensionHelpers;

namespace Garvifen.Terminal.Modules
{
    partial class TerminalDbLayer : IDBServerAddressManager, IDBAuthorizeManager, IDbAdManager, IDBBillsManager, IDBButtonsManager, IDBCashSnapshotManager,
        IDBServiceCardManager, IDBCassetteManager, IDBCertificates, IDBKioskDeviceManager, IDBDetailsManager, IDBEventManager, IExecuteQuery, IDBKioskData,
        IDBKioskLockManager, IDBLanguageManager, IDBPaymentMethodManager, IDBLogsManager, IDBMultimediaManager, IDBPaymentContext, IDBPaymentManager,
        IDBAdvertisementManager, IDBDispenserManager, IDBPayoutManager, IDBRequestCacheManager, IRestoreDatabasePassword, IDBServiceManager, IDBStatisticManager,
        IDBSurveyManager, IDBTerminalEvaluations, IDBToDos, IDBTrafficManager, IDBUiResourcesManager, IDBUserManager, ITerminalDbLayer, IDBManager,
        IInitializable, IDBTerminalDataProvider, IDBKioskEventManager, IDBSettingsConfig
    {
        /// <summary>
        /// Adds numberOfTransitions to the stored counter in one SQL statement, so the database
        /// does the arithmetic and no separate read is needed. The default of 1 counts a single
        /// transition. If no row has the given id, nothing changes and no error is raised.
        /// </summary>
        private void UpdateServiceStatistic(int serviceStatisticId, int numberOfTransitions = 1)
        {
            using (
                var command = new SQLiteCommand("UPDATE SERVICES_STATISTIC SET number_of_transitions = number_of_transitions + @number_of_transitions WHERE service_statistic_id = @service_statistic_id", Connection))
            {
                command.Parameters.Add("@service_statistic_id", DbType.Int32).Value = serviceStatisticId;
                command.Parameters.Add("@number_of_transitions", DbType.Int32).Value = numberOfTransitions;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts one statistic row and returns its new id. start_of_statistic_collection comes
        /// from the local clock at insert time, not from the object. A null ServiceGroupId or
        /// ButtonId is stored as SQL NULL through DBNull.Value.
        /// </summary>
        private int InsertServiceStatistic(ServiceStatistic serviceStatistic)
        {
            using (
                var command =
                    new SQLiteCommand("INSERT INTO SERVICES_STATISTIC (serv_statistic_type_id, start_of_statistic_collection, serv_id, serv_group_id, button_id, is_multi_context, number_of_transitions, need_to_send)" +
                                      " VALUES (@serv_statistic_type_id, @start_of_statistic_collection, @serv_id, @serv_group_id, @button_id, @is_multi_context, @number_of_transitions, @need_to_send);" +
                                      " SELECT last_insert_rowid(); ", Connection))
            {
                command.Parameters.Add("@serv_statistic_type_id", DbType.Int32).Value = serviceStatistic.ServiceStatisticType;
                command.Parameters.Add("@start_of_statistic_collection", DbType.DateTime).Value = DateTime.Now;
                command.Parameters.Add("@serv_id", DbType.Int32).Value = serviceStatistic.ServiceId;
                command.Parameters.Add("@serv_group_id", DbType.Int32).Value = serviceStatistic.ServiceGroupId.HasValue ? (object)serviceStatistic.ServiceGroupId : DBNull.Value;
                command.Parameters.Add("@button_id", DbType.Int32).Value = serviceStatistic.ButtonId.HasValue ? (object)serviceStatistic.ButtonId : DBNull.Value;
                command.Parameters.Add("@is_multi_context", DbType.Boolean).Value = serviceStatistic.IsMultiContext;
                command.Parameters.Add("@number_of_transitions", DbType.Int32).Value = serviceStatistic.NumberOfTransitions;
                command.Parameters.Add("@need_to_send", DbType.Boolean).Value = serviceStatistic.NeedToSend;
                // The batch ends with SELECT last_insert_rowid(), so ExecuteScalar yields the
                // rowid just created on this connection. Convert.ToInt32 narrows it from SQLite's
                // 64-bit integer.
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Removes statistics last sent before period that no longer wait to be sent. A row whose
        /// last_send_date is NULL is kept, because comparing NULL with &lt; is never true in SQL.
        /// </summary>
        public void DeleteServiceStatistic(DateTime period)
        {
            const string query = "DELETE FROM SERVICES_STATISTIC WHERE last_send_date < @period AND need_to_send = 0 ";
            using (var command = new SQLiteCommand(query, Connection))
            {
                command.Parameters.Add("@period", DbType.DateTime).Value = period;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Counts every row of SURVEY_QUESTIONS regardless of profile. Each read runs a new query,
        /// and nothing is cached.
        /// </summary>
        public int SurveyQuestionCount
        {
            get
            {
                using (var command = new SQLiteCommand("select count(1) from SURVEY_QUESTIONS", Connection))
                {
                    return Convert.ToInt32(command.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Returns the next entry question for a survey session, or null when the question table is
        /// empty. Candidates are questions linked to a profile of the given user group that were
        /// not yet answered under surveyGuid. A question that is the next_question_id of any answer
        /// is never picked here. LIMIT 1 without ORDER BY leaves the choice among candidates to
        /// SQLite.
        /// </summary>
        public SurveyQuestion RandomSurveyQuestion(string surveyGuid, int? userGroupProfileId)
        {
            if (SurveyQuestionCount == 0)
                return null;

            int questionId;
            const string command = @"select spq.survey_question_id
                                                 from SURVEY_PROFILES as sp,
                                                      SURVEY_PROFILE_QUESTIONS as spq
                                                 where sp.user_group_profile_id = @user_group_profile_id and
                                                       spq.survey_profile_id = sp.survey_profile_id and 
                                                                            spq.survey_question_id not in
		                                                                    ( select survey_question_id
		                                                                      from survey_data
		                                                                      where survey_answer_guid = @survey_guid) and
                                                      not EXISTS(select * from survey_answers as sa where  sa.next_question_id = spq.survey_question_id)
                                                 limit 1";

            using (var c = new SQLiteCommand(command, Connection))
            {
                c.Parameters.AddWithValue("survey_guid", surveyGuid);
                c.Parameters.AddWithValue("user_group_profile_id", userGroupProfileId);
                // When no candidate is left, ExecuteScalar returns null and Convert.ToInt32 turns
                // it into 0. The result then depends on whether GetSurveyQuestion finds a question
                // with id 0.
                questionId = Convert.ToInt32(c.ExecuteScalar());
            }

            return GetSurveyQuestion(questionId);
        }

        /// <summary>
        /// Counts the votes stored under the session guid, which is the number of questions already
        /// answered in that session. For example, two saved votes give 2.
        /// </summary>
        public int GetQuestionNumber(string surveyGuid)
        {
            const string command = @"select count(1)
                                                     from survey_data
                                                     where survey_answer_guid = @survey_guid";
            int questionId;
            using (var c = new SQLiteCommand(command, Connection))
            {
                c.Parameters.AddWithValue("survey_guid", surveyGuid);
                questionId = Convert.ToInt32(c.ExecuteScalar());
            }
            return questionId;
        }

        /// <summary>
        /// Counts the entry questions for a user group: the profile-question links of that group's
        /// profiles, minus questions that are the next_question_id of any answer. For example, if
        /// the group's profile holds questions 1, 2 and 3 and an answer of question 1 leads to 3,
        /// the result is 2. count(1) counts joined rows, so a question linked through two of the
        /// group's profiles is counted twice.
        /// </summary>
        public int GetQuestionsCount(int? userGroup)
        {
            const string q = @"select count(1)
                                                 from SURVEY_PROFILES as sp,
                                                 SURVEY_PROFILE_QUESTIONS as spq
                                                 where sp.user_group_profile_id = @user_group_profile_id and
                                                       spq.survey_profile_id = sp.survey_profile_id and not EXISTS(select * from survey_answers as sa where  sa.next_question_id = spq.survey_question_id)";
            int questionId;
            using (var c = new SQLiteCommand(q, Connection))
            {
                c.Parameters.AddWithValue("user_group_profile_id", userGroup);
                questionId = Convert.ToInt32(c.ExecuteScalar());
            }
            return questionId;
        }

        /// <summary>
        /// Loads one question with its answers, or null when no row has that id. Only the first row
        /// is read. The answers come from a second query in GetAnswersForSurveyQuestion, issued
        /// while this reader is still open on the same connection.
        /// </summary>
        public SurveyQuestion GetSurveyQuestion(int questionID)
        {
            using (SQLiteCommand command = new SQLiteCommand("select * from SURVEY_QUESTIONS sq where sq.survey_question_id = @questionID", Connection))
            {
                command.Parameters.AddWithValue("questionID", questionID);

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();

                        SurveyQuestion sq = ParseSurveyQuestion(reader);

                        return GetAnswersForSurveyQuestion(sq);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Maps the current reader row to a question, so the reader must already be positioned on a
        /// row. answer_type and answer_method are stored as integers and cast straight to their
        /// enums. Answers is left for the caller to fill.
        /// </summary>
        private SurveyQuestion ParseSurveyQuestion(SQLiteDataReader reader)
        {
            SurveyQuestion question = new SurveyQuestion
            {
                QuestionId = reader.SafeValue<int>("survey_question_id"),
                LayoutType = (AnswerTypeEnum)reader.SafeValue<int>("answer_type"),
                LayoutMethod = (AnswerMethodEnum)reader.SafeValue<int>("answer_method"),
                QuestionText = reader.SafeValue<string>("question_text")
            };

            return question;
        }

        /// <summary>
        /// Streams the questions of a user group's profiles as an iterator. The query runs only
        /// when enumeration starts, and the command and reader stay open until enumeration ends or
        /// is disposed. Rows are merged into one object per QuestionId only while they arrive one
        /// after another.
        /// </summary>
        public IEnumerable<SurveyQuestion> GetSurveyQuestions(int? userGroupProfileId)
        {
            SurveyQuestion result;

            using (var command = new SQLiteCommand(@"select * 
                                                     from SURVEY_PROFILES as sp,
                                                      SURVEY_PROFILE_QUESTIONS as spq
                                                     where sp.user_group_profile_id = @user_group_profile_id and
                                                       spq.survey_profile_id = sp.survey_profile_id", Connection))
            {
                result = null;
                command.Parameters.AddWithValue("user_group_profile_id", userGroupProfileId);

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var freshResult = ParseSurveyQuestion(reader);

                        // A new question starts when the id changes: the finished one is yielded
                        // first, then the fresh row becomes current. With rows for ids 5, 5, 7,
                        // the object for 5 is yielded on reaching 7, after both of its rows have
                        // added answers.
                        if (result == null || result.QuestionId != freshResult.QuestionId)
                        {
                            if (result != null)
                                yield return result;

                            result = freshResult;
                        }

                        // Every row, including the first of a question, passes the answers
                        // collected so far to ParseSurvyAnswers, and its result replaces Answers
                        // on the current question.
                        result.Answers = ParseSurvyAnswers(reader, result.Answers);
                    }
                    // The last group is yielded only after the loop, since no id change follows
                    // it. With no rows at all, nothing is yielded.
                    if (result != null)
                        yield return result;
                }
            }
        }

        /// <summary>
        /// Replaces question.Answers with the answers whose question_id matches, ordered by
        /// sort_order, and returns the same object it was given. With no matching rows, Answers
        /// becomes an empty list, not null.
        /// </summary>
        public SurveyQuestion GetAnswersForSurveyQuestion(SurveyQuestion question)
        {
            using (SQLiteCommand command = new SQLiteCommand("select * from SURVEY_ANSWERS sa where sa.question_id = @questionID order by sa.sort_order", Connection))
            {
                command.Parameters.AddWithValue("questionID", question.QuestionId);

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    var result = new List<SurveyAnswer>();

                    while (reader.Read())
                    {
                        SurveyAnswer answer = new SurveyAnswer
                        {
                            AnswerID = reader.SafeValue<int>("survey_answer_id"),
                            AnswerText = reader.SafeValue<string>("answer_text"),
                            NextQuestionId = reader.SafeValue<int?>("next_question_id"),
                            QuestionID = reader.SafeValue<int>("question_id"),
                            SortOrder = reader.SafeValue<int>("sort_order")
                        };

                        result.Add(answer);
                    }
                    question.Answers = result;
                }
            }

            return question;
        }

        /// <summary>
        /// The public overloads pass a null transaction, so the deletes run on their own, outside
        /// any transaction.
        /// </summary>
        public int ClearSurveyQuestions()
        {
            return ClearSurveyQuestions(null);
        }

        public int ClearSurveyProfiles()
        {
            return ClearSurveyProfiles(null);
        }

        /// <summary>
        /// Deletes every survey profile and returns the number of rows removed.
        /// </summary>
        private int ClearSurveyProfiles(SQLiteTransaction transaction)
        {
            int rowsCount;
            using (var command = new SQLiteCommand("delete from SURVEY_PROFILES", Connection, transaction))
            {
                rowsCount = command.ExecuteNonQuery();
            }
            return rowsCount;
        }

        /// <summary>
        /// Answers are deleted before questions in the same transaction, so no answer row outlives
        /// its question. The returned count covers only the deleted questions, not the answers.
        /// </summary>
        private int ClearSurveyQuestions(SQLiteTransaction transaction)
        {
            using (var command = new SQLiteCommand("delete from SURVEY_ANSWERS", Connection, transaction))
            {
                command.ExecuteNonQuery();
            }

            int rowsCount;
            using (var command = new SQLiteCommand("delete from SURVEY_QUESTIONS", Connection, transaction))
            {
                rowsCount = command.ExecuteNonQuery();
            }

            return rowsCount;
        }

        /// <summary>
        /// Removes every profile-to-question link and returns how many were deleted.
        /// </summary>
        private int ClearSurveyProfileQuestions(SQLiteTransaction transaction)
        {
            int rowsCount;
            using (var command = new SQLiteCommand("delete from SURVEY_PROFILE_QUESTIONS", Connection, transaction))
            {
                rowsCount = command.ExecuteNonQuery();
            }
            return rowsCount;
        }

        /// <summary>
        /// Replaces all survey configuration at once. Each of the three steps first clears its
        /// table and then inserts the given items, so anything not passed in is gone afterwards.
        /// _locker serializes this with MarkSurveyVotesAsSend and any other code that takes the
        /// same lock.
        /// </summary>
        public void UpdateSurveyProfile(IEnumerable<SurveyProfiles> surveyProfiles, IEnumerable<SurveyQuestion> questions, IEnumerable<SurveyProfileQuestion> surveyProfileQuestions)
        {
            lock (_locker)
            {
                using (var trans = Connection.BeginTransaction())
                {
                    // The order is profiles, then questions with their answers, then the links
                    // between them, all on trans. If any insert throws, the transaction is
                    // disposed before the commit is reached, which rolls back the whole
                    // replacement.
                    UpdateSurveyProfile(surveyProfiles, trans);
                    UpdateSurveyQuestions(questions, trans);
                    UpdateSurveyProfileQuestion(surveyProfileQuestions, trans);

                    trans.CheckAndCommit(true);
                }
            }
        }

        /// <summary>
        /// Clears the profile table and inserts each profile. A null element makes
        /// SaveSurveyProfile throw, which aborts the surrounding update.
        /// </summary>
        private void UpdateSurveyProfile(IEnumerable<SurveyProfiles> surveyProfiles, SQLiteTransaction transaction = null)
        {
            ClearSurveyProfiles(transaction);
            foreach (var surveyProfile in surveyProfiles)
            {
                SaveSurveyProfile(surveyProfile, transaction);
            }
        }

        /// <summary>
        /// Clears answers and questions, then saves each question together with its answers.
        /// </summary>
        private void UpdateSurveyQuestions(IEnumerable<SurveyQuestion> questions, SQLiteTransaction transaction = null)
        {
            ClearSurveyQuestions(transaction);
            foreach (var question in questions)
            {
                SaveSurveyQuestion(question, transaction);
            }
        }

        /// <summary>
        /// Clears the link table and inserts each given link.
        /// </summary>
        private void UpdateSurveyProfileQuestion(IEnumerable<SurveyProfileQuestion> surveyProfileQuestions, SQLiteTransaction transaction = null)
        {
            ClearSurveyProfileQuestions(transaction);
            foreach (var spq in surveyProfileQuestions)
            {
                SaveSurveyProfileQuestion(spq, transaction);
            }
        }

        /// <summary>
        /// Inserts one profile-to-question link on the given transaction. Null input throws
        /// ArgumentNullException before any SQL runs.
        /// </summary>
        private void SaveSurveyProfileQuestion(SurveyProfileQuestion surveyProfileQuestion, SQLiteTransaction transaction)
        {
            if (surveyProfileQuestion == null)
            {
                throw new ArgumentNullException("surveyProfileQuestion");
            }

            using (var command = new SQLiteCommand("INSERT INTO SURVEY_PROFILE_QUESTIONS" +
                                                   "(survey_profile_id,survey_question_id)" +
                                                   " VALUES" +
                                                   "(@survey_profile_id, @survey_question_id)", Connection, transaction))
            {
                command.Parameters.AddWithValue("survey_profile_id", surveyProfileQuestion.SurveyProfileId);
                command.Parameters.AddWithValue("survey_question_id", surveyProfileQuestion.SurveyQuestionId);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts one profile with the id it already carries, so ids from the input are stored as
        /// given rather than generated here.
        /// </summary>
        private void SaveSurveyProfile(SurveyProfiles surveyProfile, SQLiteTransaction transaction)
        {
            if (surveyProfile == null)
            {
                throw new ArgumentNullException("surveyProfile");
            }

            using (var command = new SQLiteCommand("INSERT INTO SURVEY_PROFILES" +
                                                   "(survey_profile_id,user_group_profile_id,is_only_survey)" +
                                                   " VALUES" +
                                                   "(@survey_profile_id, @user_group_profile_id,@is_only_survey)", Connection, transaction))
            {
                command.Parameters.AddWithValue("survey_profile_id", surveyProfile.SurveyProfileId);
                command.Parameters.AddWithValue("user_group_profile_id", surveyProfile.UserGroupProfileId);
                command.Parameters.AddWithValue("is_only_survey", surveyProfile.IsOnlySurvey);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts the question with its own id, then each of its answers. Each answer row takes
        /// question_id from the parent question, not from the answer's QuestionID, so the stored
        /// link always points at the question being saved.
        /// </summary>
        private void SaveSurveyQuestion(SurveyQuestion question, SQLiteTransaction transaction)
        {
            if (question == null)
            {
                throw new ArgumentNullException("question");
            }

            using (var command = new SQLiteCommand("INSERT INTO SURVEY_QUESTIONS" +
                                                   "(survey_question_id,question_text,answer_type,answer_method)" +
                                                   " VALUES" +
                                                   "(@survey_question_id, @question_text, @answer_type,@answer_method)", Connection, transaction))
            {
                command.Parameters.AddWithValue("survey_question_id", question.QuestionId);
                command.Parameters.AddWithValue("question_text", question.QuestionText);
                command.Parameters.AddWithValue("answer_type", question.LayoutType);
                command.Parameters.AddWithValue("answer_method", question.LayoutMethod);
                command.ExecuteNonQuery();
            }

            // With no answers, only the question row is written.
            if (!question.Answers.IsEmpty())
            {
                foreach (var answer in question.Answers)
                {
                    using (var command = new SQLiteCommand("INSERT INTO SURVEY_ANSWERS" +
                                                           "(survey_answer_id,question_id,answer_text,normal_image_id,pressed_image_id,sort_order,next_question_id)" +
                                                           " VALUES" +
                                                           "(@survey_answer_id,@question_id,@answer_text,@normal_image_id,@pressed_image_id,@sort_order,@next_question_id)", Connection, transaction))
                    {
                        command.Parameters.AddWithValue("survey_answer_id", answer.AnswerID);
                        command.Parameters.AddWithValue("question_id", question.QuestionId);
                        command.Parameters.AddWithValue("answer_text", answer.AnswerText);
                        command.Parameters.AddWithValue("sort_order", answer.SortOrder);
                        command.Parameters.AddWithValue("normal_image_id", answer.NormalImage);
                        command.Parameters.AddWithValue("pressed_image_id", answer.PressedImage);
                        command.Parameters.AddWithValue("next_question_id", answer.NextQuestionId);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Stores one vote under its session guid (survey_answer_guid) plus a newly generated
        /// answer_guid. That answer_guid later identifies this exact row when MarkSurveyVotesAsSend
        /// stamps it. Null input throws ArgumentNullException.
        /// </summary>
        public void SaveSurveyVote(SurveyVoteData answer)
        {
            if (answer == null)
            {
                throw new ArgumentNullException("answer");
            }

            using (var command = new SQLiteCommand("INSERT INTO SURVEY_DATA" +
                                                   "(survey_answer_guid, survey_question_id, survey_answer_id, answer_data,user_id,answer_guid,create_date)" +
                                                   " VALUES" +
                                                   "(@survey_answer_guid, @survey_question_id, @survey_answer_id, @answer_data,@user_id,@answer_guid,@create_date)", Connection))
            {
                command.Parameters.AddWithValue("survey_answer_guid", answer.SurveyAnswerGuid);
                command.Parameters.AddWithValue("survey_question_id", answer.SurveyQuestionId);
                command.Parameters.AddWithValue("survey_answer_id", answer.SurveyAnswerId);
                command.Parameters.AddWithValue("answer_data", answer.AnswerData);
                command.Parameters.AddWithValue("user_id", answer.UserId);
                command.Parameters.AddWithValue("answer_guid", Guid.NewGuid().ToString());
                // create_date is written as local-time text with minute precision, so two votes in
                // the same minute share the same value. RemoveSurveyVotes compares against this
                // column.
                command.Parameters.AddWithValue("create_date", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Each read runs a fresh query and returns a new list of every vote whose send_date is
        /// still NULL, that is, not yet marked as sent. An empty table gives an empty list.
        /// </summary>
        public List<SurveyVoteData> SurveyVotes
        {
            get
            {
                var result = new List<SurveyVoteData>();

                const string query = "select * from Survey_Data where send_date is NULL ";

                using (var command = new SQLiteCommand(query, Connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var vote = new SurveyVoteData
                        {
                            AnswerGuid = reader.SafeValue<string>("answer_guid"),
                            CreateDate = reader.SafeValue<DateTime>("create_date"),
                            SurveyAnswerId = reader.SafeValue<int>("survey_answer_id"),
                            SurveyQuestionId = reader.SafeValue<int>("survey_question_id"),
                            SurveyAnswerGuid = reader.SafeValue<string>("survey_answer_guid"),
                            AnswerData = reader.SafeValue<string>("answer_data"),
                            UserId = reader.SafeValue<int>("user_id")
                        };
                        result.Add(vote);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Stamps send_date on each given vote, matched by answer_guid. Those rows then drop out of
        /// SurveyVotes and become eligible for RemoveSurveyVotes. A null list is logged and
        /// ignored, and an empty list commits without updating anything.
        /// </summary>
        public void MarkSurveyVotesAsSend(List<SurveyVoteData> surveyVoteDatas)
        {
            lock (_locker)
            {
                if (surveyVoteDatas == null)
                {
                    Logger.Error("received surveyVotes are null");
                    return;
                }

                StringBuilder query = new StringBuilder();
                query.Append("update        SURVEY_DATA");
                query.Append(" set          send_date = @nowDateTime");
                query.Append(" where        [answer_guid] = @answer_guid");

                using (var trans = Connection.BeginTransaction())
                {
                    foreach (var item in surveyVoteDatas)
                    {
                        using (var command = new SQLiteCommand(query.ToString(), Connection))
                        {
                            // The timestamp text is built per item, so votes in one batch can
                            // carry slightly different send dates.
                            command.Parameters.AddWithValue("nowDateTime", DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"));
                            command.Parameters.AddWithValue("answer_guid", item.AnswerGuid);
                            command.ExecuteNonQuery();
                        }
                    }
                    trans.CheckAndCommit(true);
                }
            }
        }

        /// <summary>
        /// Deletes votes created at or before last that already have a send_date, so unsent votes
        /// are never removed here. Returns the number of deleted rows.
        /// </summary>
        public int RemoveSurveyVotes(DateTime last)
        {
            const string query = "delete from Survey_Data where create_date <= @last and send_date not null";

            using (var command = new SQLiteCommand(query, Connection))
            {
                command.Parameters.AddWithValue("last", last);

                return Convert.ToInt32(command.ExecuteNonQuery());
            }
        }

        /// <summary>
        /// Adds a rating row through ExecuteWithExceptionHandler. rated_in is filled by SQLite from
        /// its own clock converted to local time, not from the .NET clock. time_sent is not written
        /// here; MarkRatingAsSent sets it later.
        /// </summary>
        public void AddRating(int ratingType, string data, string clientData)
        {
            ExecuteWithExceptionHandler(() =>
                                   {
                                       using (var command =
                                                new SQLiteCommand(
                                                "INSERT INTO RATINGS " +
                                                "(rating_type, data, client_data, rated_in)   " +
                                                "VALUES " +
                                                "(@rating_type, @data, @client_data, DATETIME(CURRENT_TIMESTAMP, 'localtime'));",
                                                Connection))
                                       {
                                           command.Parameters.Add("@rating_type", DbType.Int32).Value = ratingType;
                                           command.Parameters.Add("@data", DbType.String).Value = data;
                                           command.Parameters.Add("@client_data", DbType.String).Value = clientData;
                                           command.ExecuteNonQuery();
                                       }
                                   });
        }

        /// <summary>
        /// Returns enabled evaluation configs joined with their counters. The LEFT JOIN keeps a
        /// config even when it has no counter row.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public List<TerminalEvaluationConfig> GetCofigs()
        {
            return ExecuteWithExceptionHandler(() =>
                                          {
                                              var result = new List<TerminalEvaluationConfig>();

                                              const string query = "SELECT     tec.rating_type" +
                                                                   "    ,tec.rating_sub_type" +
                                                                   "    ,tec.interval_between_clients" +
                                                                   "    ,tec.interval_by_days" +
                                                                   "    ,tec.is_enabled" +
                                                                   "    ,tec.config_data" +
                                                                   "    ,eco.cient_interval_counter" +
                                                                   "    ,eco.start_time" +
                                                                   " FROM TERMINAL_EVALUATIONS_CONFIG AS tec" +
                                                                   " LEFT JOIN TERMINAL_EVALUATION_COUNT eco" +
                                                                   "    ON eco.rating_type = tec.rating_type" +
                                                                   " WHERE is_enabled = 1";
                                              using (var command = new SQLiteCommand(query, Connection))
                                              using (var reader = command.ExecuteReader())
                                              {
                                                  while (reader.HasRows && reader.Read())
                                                  {
                                                      var config = ParseTerminalEvaluationConfig(reader);
                                                      // Configs whose sub type is listed in
                                                      // RatingSubTypeRequiredConfig but which have no
                                                      // ConfigData are left out, and they are not given a
                                                      // start time either.
                                                      if (config.RatingSubType != null && RatingSubTypeRequiredConfig.Contains(config.RatingSubType.Value) && config.ConfigData == null)
                                                          continue;
                                                      result.Add(config);
                                                      // A config whose StartTime comes back as
                                                      // DateTime.MinValue gets the current time. The
                                                      // counter is written back at once through
                                                      // UpdateTerminalEvaluationCounter while the reader
                                                      // is still open, so later calls read a stored start
                                                      // time.
                                                      if (config.StartTime == DateTime.MinValue)
                                                      {
                                                          config.StartTime = DateTime.Now;
                                                          UpdateTerminalEvaluationCounter(config);
                                                      }
                                                  }
                                              }
                                              return result;
                                          });
        }

        /// <summary>
        /// Reads every rating whose time_sent is NULL. The LEFT JOIN adds the sub type from its
        /// config, which comes back NULL for a rating type with no config row.
        /// _terminalEvaluationsLocker is the same lock MarkRatingAsSent takes, so these two never
        /// run at the same time.
        /// </summary>
        public List<TerminalEvaluation> GetRatingToSent()
        {
            return ExecuteWithExceptionHandler(() =>
                                          {
                                              lock(_terminalEvaluationsLocker)
                                              {
                                                  var result = new List<TerminalEvaluation>();

                                                  const string query = "SELECT     r.rating_id" +
                                                                       "    ,r.rating_type" +
                                                                       "    ,tec.rating_sub_type" +
                                                                       "    ,r.data" +
                                                                       "    ,r.client_data" +
                                                                       "    ,r.rated_in" +
                                                                       "    ,r.time_sent" +
                                                                       " FROM RATINGS AS r" +
                                                                       " LEFT JOIN TERMINAL_EVALUATIONS_CONFIG AS tec" +
                                                                       "    ON tec.rating_type = r.rating_type" +
                                                                       " WHERE time_sent IS NULL";
                                                  using (var command = new SQLiteCommand(query, Connection))
                                                  using (var reader = command.ExecuteReader())
                                                  {
                                                      while (reader.HasRows && reader.Read())
                                                      {
                                                          result.Add(ParseRating(reader));
                                                      }
                                                  }
                                                  return result;
                                              }
                                          });
        }

        /// <summary>
        /// Stamps time_sent with SQLite's local time on every rating whose id is listed. The ids
        /// are formatted as integers straight into the IN list, so one statement covers the whole
        /// batch. ratingIds is enumerated once while the statement text is built.
        /// </summary>
        public void MarkRatingAsSent(IEnumerable<int> ratingIds)
        {
            ExecuteWithExceptionHandler(() =>
                {
                    lock(_terminalEvaluationsLocker)
                    {
                        using (var command = new SQLiteCommand("UPDATE RATINGS" +
                                                               "   SET         time_sent = DATETIME(CURRENT_TIMESTAMP, 'localtime') WHERE rating_id IN (" +
                                                               string.Join(",", ratingIds.Select(x => x.ToString()).ToArray()) + ")", Connection))
                            command.ExecuteNonQuery();
                    }
                });
        }
    }
}
