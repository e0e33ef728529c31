/*
 * Client over several Address entries plus a Reserve Uri, exposing the WCF CommunicationState and
 * OnOpened and OnOpenFailed events that carry NetworkAddressEventArgs.
 */
using System;
using Garvifen.BusinessObjects;
using System.ServiceModel;
using Interfaces.Network.Event;

namespace Interfaces.Network
{
    public interface IMultiAddressClientBase
    {
        void Open();
        Address[] Addresses { get; }
        Uri Reserve { get; }
        CommunicationState ChanelState { get; }
        void CloseCommunicator();

        event EventHandler<NetworkAddressEventArgs> OnOpened;
        event EventHandler<NetworkAddressEventArgs> OnOpenFailed;
    }
}
