using System;
using System.ComponentModel;
using Interfaces.Event;

namespace Interfaces
{
    /// <summary>
    /// Carries out the server's commands and keeps the kiosk's data and clock up to date.
    /// </summary>
    public interface IRemoteController
    {
        event EventHandler DisableReceivePayments;
        event EventHandler EnableReceivePayments;
        event EventHandler KioskPropertiesUpdated;
        event EventHandler PlayListUpdated;
        event EventHandler<ServiceUpdateEventArgs> ServicesUpdated;
        event EventHandler ButtonsInfoUpdated;
        event EventHandler ButtonsTypeUpdated;
        event EventHandler LanguagesUpdated;
        event EventHandler ServiceParamsUpdated;
        event EventHandler<SkinUpdateEventArgs> SkinUpdated;
        event EventHandler UiResourcesUpdated;
        event EventHandler TerminalActivitiesUpdated;

        /// <summary>Payments are taken even while the server cannot be reached.</summary>
        bool AllowOfflineWork { get; }

        bool ReceivePaymentsEnabled { get; }

        string ServerMessage { get; set; }

        void UpdateTime();

        void SetSystemTime(DateTime time, bool timeChangeForDelayStart = false);

        void SyncUpdateTime(RunWorkerCompletedEventHandler callback);

        void ForceCommandFetch();

        bool CancelCommand(int? userId, string userLogin);

        void DownloadVerificationMultimedia();
    }
}
