using System;

namespace Garvifen.BusinessObjects.СustomerRatings
{
    /// <summary>
    /// An evaluation config with its running counter of clients and the start of its period.
    /// </summary>
    public class TerminalEvaluationConfig : EvaluationConfig
    {
        public int CientIntervalCounter { get; set; }

        public DateTime StartTime { get; set; }

        /// <summary>
        /// The config holds a question (its text uid); a multiple-choice question (sub type 2)
        /// also needs its answers.
        /// </summary>
        public bool HasValidConfigData =>
            ConfigData?.QuestionUid != null && (RatingSubType != 2 || ConfigData.Answers.Count > 0);
    }
}
