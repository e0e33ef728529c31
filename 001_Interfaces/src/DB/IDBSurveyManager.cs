using System.Collections.Generic;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.BusinessObjects.Survey;

namespace Interfaces.DB
{
    public interface IDBSurveyManager : IDBKioskData
    {
        SurveyQuestion GetSurveyQuestion(int questionID);

        IEnumerable<SurveyQuestion> GetSurveyQuestions(int? userGroupProfileId);

        /// <summary>Records one answer of a survey session (read back by SurveyVotes to be sent).</summary>
        void SaveSurveyVote(SurveyVoteData answer);
    }
}
