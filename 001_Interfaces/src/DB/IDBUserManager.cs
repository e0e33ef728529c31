using System.Collections.Generic;
using Garvifen.BusinessObjects.User;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.BusinessObjects.Survey;
using System;

namespace Interfaces.DB
{
    public interface IDBUserManager
    {
        User GetUser(string login, string passwordMD5);

        bool? IsOnlySurvey(int? userGroupId);

        int ServiceUsersCount { get; }

        void UpdateNeedToSendEncashmentCheckToEmailByUserId(int userId, bool needTоSendEncashmentCheckToEmail);

        void UpdateUsers(List<User> users);

        int ClearSurveyProfiles();

        int ClearSurveyQuestions();

        string GetKioskProperty(string name);

        string GetKioskProperty(string name, out DateTime? timeStamp);

        string GetKioskProperty(Enums.KioskPropertyKeys prop, out DateTime? timeStamp);

        string GetKioskProperty(Enums.KioskPropertyKeys prop);

        bool UpdateKioskProperty(string key, string value, bool setTimeStamp = false);

        void UpdateKioskPropertyTimeStamp(string key);

        void UpdateKioskPropertyTimeStamp(Enums.KioskPropertyKeys prop);

        void UpdateStatisticsTypes(List<StatisticType> info);

        void UpdateSurveyProfile(IEnumerable<SurveyProfiles> surveyProfiles, IEnumerable<SurveyQuestion> questions, IEnumerable<SurveyProfileQuestion> surveyProfileQuestions);
    }
}
