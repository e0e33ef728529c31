/*
 * Serializable name and priority setting for a network interface that raises PropertyChanged on
 * every assignment to either property, even when the value is unchanged, so bound views refresh.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Interfaces.Network
{
    [Serializable]
    public class NetworkInterfaceSetting : INetworkInterfaceSetting, INotifyPropertyChanged
    {
        private int priority;
        private string name;

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                // CallerMemberName supplies "Name" here, so no property-name string literal is
                // needed.
                NotifyPropertyChanged();
            }
        }

        public int Priority
        {
            get { return priority; }
            set
            {
                priority = value;
                NotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the delegate to a local first means a handler that unsubscribes between the
            // null check and the call cannot cause a null invocation.
            var handler = PropertyChanged;

            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
