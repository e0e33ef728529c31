namespace Garvifen.BusinessObjects.Survey
{
    /// <summary>
    /// A question belonging to a survey profile (SURVEY_PROFILE_QUESTIONS row).
    /// </summary>
    public class SurveyProfileQuestion
    {
        public int SurveyProfileId { get; set; }

        public int SurveyQuestionId { get; set; }
    }
}
