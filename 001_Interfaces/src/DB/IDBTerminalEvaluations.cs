using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects.СustomerRatings;

namespace Interfaces.DB
{
    /// <summary>
    /// Terminal ratings, kept until marked sent, and evaluation configs with their counters.
    /// </summary>
    public interface IDBTerminalEvaluations
    {
        void DeleteRating(DateTime dateTime);

        List<TerminalEvaluation> GetRatingToSent();

        void MarkRatingAsSent(IEnumerable<int> ratingIds);

        void UpdateEvaluationConfig(EvaluationConfig config);

        void UpdateEvaluationConfig(List<EvaluationConfig> configs);

        List<TerminalEvaluationConfig> GetCofigs();

        void AddRating(int ratingType, string data, string clientData);

        void UpdateTerminalEvaluationCounter(TerminalEvaluationConfig evaluationConfig);

        void ResetTerminalEvaluationCounter(TerminalEvaluationConfig evaluationConfig);
    }
}
