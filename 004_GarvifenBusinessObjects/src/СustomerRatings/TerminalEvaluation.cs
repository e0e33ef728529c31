using System;

namespace Garvifen.BusinessObjects.СustomerRatings
{
    /// <summary>
    /// A rating given by a client (RATINGS row).
    /// </summary>
    public class TerminalEvaluation
    {
        public int RatingId { get; set; }

        public int RatingType { get; set; }

        public int? RatingSubType { get; set; }

        public string Data { get; set; }

        public string ClientData { get; set; }

        public DateTime RatedIn { get; set; }
    }
}
