/*
 * Event data carrying a settable INetworkInterface reference for handlers to read.
 */
using System;

namespace Interfaces.Network.Event
{
    public class NetworkInterfaceEventArgs : EventArgs
    {
        #region Public Properties

        public INetworkInterface Interface { get; set; }

        #endregion Public Properties
    }
}
