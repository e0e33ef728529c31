using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Event;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.Statistic;
using Interfaces.Event;
using System;
using System.Collections.Generic;

namespace Interfaces.DB
{
    /// <summary>
    /// Event log, traffic, device, lock, statistics and survey data waiting to be sent, with the
    /// calls that mark each item as sent.
    /// </summary>
    public interface IDBEventManager
    {
        void AddToEventLog(Interfaces.Event.EventSource eventSource, Interfaces.Event.EventCode eventCode, string binData = null);

        /// <summary>
        /// The source's newest event, of the given code when one is given; null when there is none.
        /// </summary>
        Garvifen.BusinessObjects.Event.EventLog GetLastEvent(Interfaces.Event.EventSource eventSource, Interfaces.Event.EventCode? eventCode = null);

        /// <summary>
        /// Same arguments as AddToEventLog, and binData defaults to null here too.
        /// AddToEventLogSafe has no default, so its callers must always pass binData.
        /// </summary>
        void AddToEventLogOnBackground(Interfaces.Event.EventSource eventSource, Interfaces.Event.EventCode eventCode, string binData = null);

        void AddToEventLogAndForceSend(Interfaces.Event.EventSource eventSource, Interfaces.Event.EventCode eventCode, string binData = null);

        void AddToEventLogSafe(EventSource eventSource, EventCode eventCode, string binData);

        List<EventLog> EventLogs { get; }

        KioskTraffic GetTrafficToSend(DateTime period);

        KioskDevices KioskDevices { get; }

        /// <summary>
        /// Takes the ids as one string, unlike MarkServiceStatisticsAsSend and the other Mark calls
        /// that take a list or a single number.
        /// </summary>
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
    }
}
