using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Event;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.Statistic;
using Interfaces.Event;

namespace Interfaces.DB
{
    public interface IDBKioskEventManager
    {
        void AddToEventLog(EventSource eventSource, EventCode eventCode, string binData = null);

        void AddToEventLogOnBackground(Interfaces.Event.EventSource eventSource, Interfaces.Event.EventCode eventCode, string binData = null);

        void DeleteEventLogEntry(int eventLogId);

        void DeleteEventLogEntry(DateTime dateTime);

        void DeleteTraffic(int kioskTrafficId);

        void DeleteTraffic(DateTime dateTime);

        List<EventLog> EventLogs { get; }

        KioskTraffic GetTrafficToSend(DateTime period);

        KioskDevices KioskDevices { get; }

        void MarkEventLogsAsSent(string eventLogIds);

        void MarkKioskDeviceAsSent(int kioskDeviceId);

        void MarkKioskLockAsSent(long kioskLoskId);

        void MarkServiceStatisticsAsSend(List<ServiceStatistic> serviceStatistics);

        void MarkStatisticsAsSend(List<KioskStatistics> kStatistics);

        void MarkSurveyVotesAsSend(List<SurveyVoteData> surveyVoteDatas);

        void MarkTrafficAsSent(int kioskTrafficId);

        IList<Garvifen.BusinessObjects.Kiosk.KioskLosk> NotClosedKioskLocks { get; }

        List<ServiceStatistic> ServiceStatisticsToSend { get; }

        List<KioskStatistics> StatisticsToSend { get; }

        List<SurveyVoteData> SurveyVotes { get; }

        void AddToEventLogAndForceSend(Interfaces.Event.EventSource eventSource, Interfaces.Event.EventCode eventCode, string binData);

        void AddToEventLogSafe(EventSource eventSource, EventCode eventCode, string binData);

        EventLog GetLastEvent(Interfaces.Event.EventSource eventSource, Interfaces.Event.EventCode? eventCode = null);
    }
}
