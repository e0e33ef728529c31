/*
 * Address event data extended with a settable WCF ClientBase<T> slot that a handler can fill for
 * the given address.
 */
using System.ServiceModel;
using Garvifen.BusinessObjects;

namespace Interfaces.Network.Event
{
    public class ResolveClientEventArgs<T> : NetworkAddressEventArgs where T : class
    {
        #region Constructors

        public ResolveClientEventArgs(Address address)
            : base(address)
        {
        }

        #endregion Constructors

        #region Public Properties

        public ClientBase<T> Client { get; set; }

        #endregion Public Properties
    }
}
