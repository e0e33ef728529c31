/*
 * Settable Name and integer Priority; extends INotifyPropertyChanged for change notification.
 */
using System.ComponentModel;

namespace Interfaces.Network
{
    public interface INetworkInterfaceSetting : INotifyPropertyChanged
    {
        string Name { get; set; }
        int Priority { get; set; }
    }
}
