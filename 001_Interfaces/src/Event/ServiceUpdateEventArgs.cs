/*
 * Event data telling handlers whether a full service update is needed; the flag defaults to false
 * and can be set only by the constructor.
 */
using System;

namespace Interfaces.Event
{
    public class ServiceUpdateEventArgs : EventArgs
    {
        #region .Constructors
        public ServiceUpdateEventArgs(bool needUpdate = false)
        {
            NeedFullUpdate = needUpdate;
        }
        #endregion .Constructors

        #region .Properties
        public bool NeedFullUpdate { get; private set; }
        #endregion .Properties
    }
}
