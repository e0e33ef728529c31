namespace Garvifen.BusinessObjects.Survey
{
    /// <summary>
    /// A survey profile of a user group (SURVEY_PROFILES row).
    /// </summary>
    public class SurveyProfiles
    {
        public int SurveyProfileId { get; set; }

        public int? UserGroupProfileId { get; set; }

        public bool IsOnlySurvey { get; set; }
    }
}
