using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Survey;
using Garvifen.Terminal.Modules.Helper;

namespace Garvifen.Terminal.Modules
{
    /// <summary>
    /// Members the other pieces call and none of them holds.
    /// </summary>
    internal partial class TerminalDbLayer
    {
        /// <summary>
        /// Adds the answer the current row carries (SURVEY_ANSWERS columns) to answers; a row
        /// without an answer adds nothing. Returns the list, a new one when answers is null.
        /// </summary>
        private static List<SurveyAnswer> ParseSurvyAnswers(SQLiteDataReader reader, List<SurveyAnswer> answers)
        {
            var result = answers ?? new List<SurveyAnswer>();

            var answerId = reader.SafeValue<int?>("survey_answer_id");
            if (answerId.HasValue)
            {
                result.Add(new SurveyAnswer
                {
                    AnswerID = answerId.Value,
                    AnswerText = reader.SafeValue<string>("answer_text"),
                    NextQuestionId = reader.SafeValue<int?>("next_question_id"),
                    QuestionID = reader.SafeValue<int>("question_id"),
                    SortOrder = reader.SafeValue<int>("sort_order")
                });
            }

            return result;
        }

        /// <summary>
        /// Stores a notification still to be sent (time_sent stays NULL).
        /// </summary>
        private void UpdateQueryAddNotification(PaymentNotification notification)
        {
            using (var command = new SQLiteCommand(@"INSERT INTO PAYMENT_NOTIFICATION (pay_id, notification_type, content_type, recipient, batch_id)
                                                     VALUES (@pay_id, @notification_type, @content_type, @recipient, @batch_id)", Connection))
            {
                command.Parameters.Add("@pay_id", DbType.Int64).Value = notification.PayId;
                command.Parameters.Add("@notification_type", DbType.Int32).Value = (int)notification.NotifyBy;
                command.Parameters.Add("@content_type", DbType.Int32).Value = (int)notification.ContentType;
                command.Parameters.Add("@recipient", DbType.String).Value = notification.Recipient;
                command.Parameters.Add("@batch_id", DbType.Int64).Value = notification.BathchId;
                command.ExecuteNonQuery();
            }
        }
    }
}
