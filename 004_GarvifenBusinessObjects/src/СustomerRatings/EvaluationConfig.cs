namespace Garvifen.BusinessObjects.СustomerRatings
{
    /// <summary>
    /// How and how often clients are asked to rate the terminal (EVALUATION_CONFIG row).
    /// </summary>
    public class EvaluationConfig
    {
        public int RatingType { get; set; }

        public int? RatingSubType { get; set; }

        public int IntervalBetweenClients { get; set; }

        public int? IntervalByDays { get; set; }

        public bool IsEnabled { get; set; }

        public EvaluationSettings ConfigData { get; set; }
    }
}
