using System.Collections.Generic;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.BusinessObjects.Survey;
using Garvifen.BusinessObjects.User;
using System;

namespace Interfaces.DB
{
    /// <summary>
    /// Kiosk properties as string key-value pairs, addressed by name or by KioskPropertyKeys, plus
    /// survey, statistics type and user data.
    /// </summary>
    public interface IDBKioskData
    {
        string GetKioskProperty(string name);
        /// <summary>
        /// The out overloads also hand back the stored time stamp, which can be null.
        /// </summary>
        string GetKioskProperty(string name, out DateTime? timeStamp);
        string GetKioskProperty(Enums.KioskPropertyKeys prop);
        string GetKioskProperty(Enums.KioskPropertyKeys prop, out DateTime? timeStamp);
        /// <summary>
        /// setTimeStamp is false by default; UpdateKioskPropertyTimeStamp touches the time stamp on
        /// its own.
        /// </summary>
        bool UpdateKioskProperty(string key, string value, bool setTimeStamp = false);

        bool CanBeEncashedWithoutCassette { get; }

        IDictionary<string, string> GetAllKioskProperties();

        bool HasKey(string key);

        void UpdateKioskProperties(IDictionary<string, string> properties);

        void UpdateKioskPropertyTimeStamp(string key);

        void UpdateKioskPropertyTimeStamp(Interfaces.DB.Enums.KioskPropertyKeys prop);

        int ClearSurveyProfiles();

        int ClearSurveyQuestions();

        void UpdateStatisticsTypes(List<StatisticType> info);

        void UpdateSurveyProfile(IEnumerable<SurveyProfiles> surveyProfiles, IEnumerable<SurveyQuestion> questions, IEnumerable<SurveyProfileQuestion> surveyProfileQuestions);

        void UpdateUsers(List<User> users);
    }
}
