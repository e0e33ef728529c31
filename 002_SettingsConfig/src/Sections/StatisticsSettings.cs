/*
 * Holds the switch and the interval for sending service statistics. Each raises PropertyChanged
 * only when its value actually changes.
 */
using System.ComponentModel;

using SettingsConfig.Annotations;

// ReSharper disable once CheckNamespace
namespace SettingsConfig.Sections
{
    public class StatisticsSettings : INotifyPropertyChanged
    {
        private bool _enableServicesStatistic;
        /// <summary>
        /// Defaults to 4 until it is set. The setter accepts any integer, including zero or
        /// negative values, without validation.
        /// </summary>
        private int _servicesStatisticSendInterval =4;

        public bool EnableServicesStatistic
        {
            get
            {
                return _enableServicesStatistic;
            }
            set
            {
                if (_enableServicesStatistic == value)
                {
                    return;
                }

                _enableServicesStatistic = value;

                NotifyPropertyChanged("EnableServicesStatistic");
            }
        }

        public int ServicesStatisticSendInterval
        {
            get
            {
                return _servicesStatisticSendInterval;
            }
            set
            {
                // The early return on an equal value means, for instance, that reassigning 4 does
                // not trigger handlers.
                if (_servicesStatisticSendInterval == value)
                {
                    return;
                }

                _servicesStatisticSendInterval = value;

                NotifyPropertyChanged("ServicesStatisticSendInterval");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
