/*
 * Event data naming a skin for handlers; the name is given at construction but stays publicly
 * settable afterward.
 */
using System;

namespace Interfaces.Event
{
    public class SkinUpdateEventArgs : EventArgs
    {
        #region .Constructors

        public SkinUpdateEventArgs(string skinName)
        {
            this.SkinName = skinName;
        }

        #endregion .Constructors

        #region .Properties

        public string SkinName { get; set; }

        #endregion .Properties
    }
}
