/*
 * Event data wrapping an Address, which the constructor sets once and which has a private setter
 * after that.
 */
using System;
using Garvifen.BusinessObjects;

namespace Interfaces.Network.Event
{
    public class NetworkAddressEventArgs : EventArgs
    {
        #region Constructors

        public NetworkAddressEventArgs(Address address)
        {
            this.Address = address;
        }

        #endregion Constructors

        #region Public Properties

        public Address Address { get; private set; }

        #endregion Public Properties
    }
}
