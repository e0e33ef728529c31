using System;
using System.Collections.Generic;
using System.Threading;
using Garvifen.TerminalServer.EventsService;
using Garvifen.TerminalServer.PaymentsService;
using Garvifen.TerminalServer.TerminalService;
using Garvifen.TerminalServer.UpdatesService;
using Interfaces.Network;
using Interfaces.Network.Clients;
using Interfaces.Network.Event;

namespace Interfaces.Modules
{
    /// <summary>
    /// Keeps the kiosk's link to its server and hands out the clients of the server's services.
    /// </summary>
    public interface IConnectionManager
    {
        /// <summary>
        /// The events come in pairs: ConnectionEstablished with ConnectionBroken, and
        /// DisableReceivePayments with EnableReceivePayments.
        /// </summary>
        event EventHandler ConnectionEstablished;
        event EventHandler ConnectionBroken;
        event EventHandler DisableReceivePayments;
        event EventHandler EnableReceivePayments;
        event EventHandler<NetworkInterfaceEventArgs> ActiveInterfaceChanged;

        /// <summary>
        /// A WaitHandle, so callers can block on it until it is signaled.
        /// </summary>
        WaitHandle InitializationHandle { get; }
        bool IsConnected { get; }
        bool ReceivePaymentsEnabled { get; }
        int AddressCount { get; }
        long CurrentInterfaceTrafficUsage { get; }
        NetworkInterfaceSetting[] CurrentSettings { get; }
        INetworkInterface CurrentInterface { get; }
        IEnumerable<INetworkInterfaceWrapper> Interfaces { get; }
        IEnumerable<IModemInterface> Modems { get; }

        IPaymentsService PaymentsService { get; }
        IEventsService EventsService { get; }
        IUpdatesService UpdatesService { get; }
        ITerminalService TerminalService { get; }
        IBNCController BncController { get; }
        IMessagePollerService MessagePollerService { get; }

        IToDoService ToDoService { get; }
        /// <summary>
        /// One client that covers every push poll listed in IPollerServices.
        /// </summary>
        IPollerServices PollerServices { get; }
        IPhoneNumberVerificationService PhoneNumberVerificationService { get; }
        IRefundPaymentService RefundPaymentService { get; }
        IClientFullNameService ClientFullNameService { get; }
        IPosValidateService PosValidateService { get; }
        IPersonalAreaService PersonalAreaService { get; }
        IServiceCardService ServiceCardService { get; }
        IDownloadImageService ImageService { get; }

        void Start();
        void Reorder();
        bool CheckConnectionExists(bool refresh = false);
        void UpdateDbConnectionSettings();
        void DoNotCloseConnection();
    }
}
