/*
 * Declares the duplex session contract through which a kiosk reports log entries, device changes,
 * traffic, statistics, open locks, survey votes, connection settings and evaluations to the
 * server. Each operation returns void but is not marked one-way, so a WCF caller still waits for
 * the service's reply. The server can call back on the same session through
 * IEventsServiceCallBack.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Event;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.KioskApi.DataArchiver;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.BusinessObjects.СustomerRatings;

namespace Garvifen.TerminalServer.EventsService
{
    /// <summary>
    /// SessionMode.Required means the binding must support sessions; WCF refuses to open the
    /// service over a binding without them.
    /// </summary>
    [ServiceContract(Name = "EventsService", SessionMode = SessionMode.Required,
        CallbackContract = typeof(IEventsServiceCallBack))]
    public interface IEventsService : IDisposable
    {
        [OperationContract(Name = "NewEventLogEntry")]
        void NewEventLogEntry(EventLog eventLogEntry);

        /// <summary>
        /// Sends log entries as a byte array whose parameter carries a DataArchiver attribute
        /// naming Zip with gZipDataNotCompressed set to true. NewEventLogEntry sends a single
        /// EventLog object instead.
        /// </summary>
        [OperationContract(Name = "NewEventLogsZip")]
        void NewEventLogsZip([DataArchiver(DataArchiver.Archiver.Zip, gZipDataNotCompressed:true)] byte[] eventLogsZip);

        [OperationContract(Name = "KioskDevicesChanged")]
        void KioskDevicesChanged(KioskDevices kioskDevices);

        [OperationContract(Name = "NewKioskTraffic")]
        void NewKioskTraffic(KioskTraffic kioskTraffic);

        [OperationContract(Name = "NewTerminalStatistics")]
        void NewTerminalStatistics(List<KioskStatistics> kiosksStatistics);

        [OperationContract(Name = "NotClosedKioskLocks")]
        void NotClosedKioskLocks(List<KioskLosk> kiosksLosks);

        [OperationContract(Name = "SaveVotingStatistic")]
        void SaveVotingStatistic(List<SurveyVoteData> voteData);

        [OperationContract(Name = "SaveConfigConnectionHistory")]
        void SaveConfigConnectionHistory(ConnectionSettingsConfig settingsHistory);

        [OperationContract(Name = "SendServiceStatistic")]
        void SendServiceStatistic(List<ServiceStatistic> serviceStatistics);

        [OperationContract(Name = "SendTerminalEvaluation")]
        void SendTerminalEvaluation(List<TerminalEvaluation> evaluations);
    }
}
