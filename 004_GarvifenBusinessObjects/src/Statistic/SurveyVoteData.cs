using System;

namespace Garvifen.BusinessObjects.Statistic
{
    /// <summary>
    /// One answer given in a survey on the terminal (a SURVEY_DATA row), sent with the voting
    /// statistics.
    /// </summary>
    public class SurveyVoteData
    {
        /// <summary>
        /// Ties the votes of one survey session together.
        /// </summary>
        public string SurveyAnswerGuid { get; set; }

        public int SurveyQuestionId { get; set; }

        public int SurveyAnswerId { get; set; }

        public string AnswerData { get; set; }

        public int UserId { get; set; }

        /// <summary>
        /// Key of the vote itself.
        /// </summary>
        public string AnswerGuid { get; set; }

        public DateTime CreateDate { get; set; }
    }
}
