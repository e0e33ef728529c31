using System;

namespace Garvifen.BusinessObjects.Survey
{
    /// <summary>
    /// A client's answer to a survey question (SURVEY_VOTES row).
    /// </summary>
    public class SurveyVoteData
    {
        public string AnswerGuid { get; set; }

        public DateTime CreateDate { get; set; }

        public int SurveyAnswerId { get; set; }

        public int SurveyQuestionId { get; set; }

        public string SurveyAnswerGuid { get; set; }

        public string AnswerData { get; set; }

        public int? UserId { get; set; }
    }
}
