using System.Collections.Generic;
using Garvifen.BusinessObjects.Survey;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.BusinessObjects.User;
using System;

namespace Interfaces.DB
{
    public interface IDBSurveyManager
    {
        int ClearSurveyProfiles();

        int ClearSurveyQuestions();

        SurveyQuestion GetSurveyQuestion(int questionID);

        IEnumerable<SurveyQuestion> GetSurveyQuestions(int? userGroupProfileId);

        void UpdateSurveyProfile(IEnumerable<SurveyProfiles> surveyProfiles, IEnumerable<SurveyQuestion> questions, IEnumerable<SurveyProfileQuestion> surveyProfileQuestions);

        string GetKioskProperty(string name);

        string GetKioskProperty(string name, out DateTime? timeStamp);

        string GetKioskProperty(Enums.KioskPropertyKeys prop, out DateTime? timeStamp);

        string GetKioskProperty(Enums.KioskPropertyKeys prop);

        bool UpdateKioskProperty(string key, string value, bool setTimeStamp = false);

        void UpdateKioskPropertyTimeStamp(string key);

        void UpdateKioskPropertyTimeStamp(Enums.KioskPropertyKeys prop);

        void UpdateStatisticsTypes(List<StatisticType> info);

        void UpdateUsers(List<User> users);

        /// <summary>Records one answer of a survey session (read back by SurveyVotes to be sent).</summary>
        void SaveSurveyVote(SurveyVoteData answer);
    }
}
