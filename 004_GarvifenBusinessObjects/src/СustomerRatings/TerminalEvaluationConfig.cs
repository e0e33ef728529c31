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
    }
}
