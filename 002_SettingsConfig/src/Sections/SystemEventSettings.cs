/*
 * Wraps a single array of system task settings. The array starts null, and the setter notifies on
 * every assignment because it has no equality check.
 */
using System;
using System.ComponentModel;
using Garvifen.BusinessObjects.SystemEvent;

// ReSharper disable once CheckNamespace
namespace SettingsConfig.Sections
{
    [Serializable]
    public class SystemEventSettings : INotifyPropertyChanged
    {
        private SystemTaskSetting[] settings;
        public SystemTaskSetting[] Settings
        {
            get { return settings; }
            set
            {
                settings = value;
                NotifyPropertyChanged("Settings");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string name)
        {
            // Reading the event into a local once keeps the null check and the call on the same
            // delegate.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
