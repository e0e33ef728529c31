using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.BusinessObjects.Survey;
using Garvifen.BusinessObjects.User;

namespace Interfaces.DB
{
    public interface IDBStatisticManager
    {
        void DeleteServiceStatistic(DateTime period);

        void UpdateStatisticsTypes(List<StatisticType> info);

        int ClearSurveyProfiles();

        int ClearSurveyQuestions();

        string GetKioskProperty(string name);

        string GetKioskProperty(string name, out DateTime? timeStamp);

        string GetKioskProperty(Enums.KioskPropertyKeys prop, out DateTime? timeStamp);

        string GetKioskProperty(Enums.KioskPropertyKeys prop);

        bool UpdateKioskProperty(string key, string value, bool setTimeStamp = false);

        void UpdateKioskPropertyTimeStamp(string key);

        void UpdateKioskPropertyTimeStamp(Enums.KioskPropertyKeys prop);

        void UpdateSurveyProfile(IEnumerable<SurveyProfiles> surveyProfiles, IEnumerable<SurveyQuestion> questions, IEnumerable<SurveyProfileQuestion> surveyProfileQuestions);

        void UpdateUsers(List<User> users);

        StatisticType GetStatisticType(StatisticEventArgs e);

        KioskStatistics GetKioskStatistic(int statisticTypeId, int? objId, DateTime accountingTime);

        void UpdateKioskStatistic(int kioskStatisticId, decimal addStatisticValue);

        void InsertKioskStatistic(KioskStatistics kioskStatistic);

        int AddServiceStatistic(ServiceStatisticType transitionFrom, int servId, int? buttonId = null, int? servGroupId = null, bool isMultiContext = false);

        void IncreaseNumberOfPayments(IEnumerable<int> serviceStatisticIds);
    }
}
