/*
 * Holds the network, modem and restart configuration as a bindable object. Each public property
 * wraps a private field that starts at its initialiser value, and most setters compare the new
 * value with the stored one and call NotifyPropertyChanged only on a real change, so bound views
 * refresh once per edit. The class is laid out for XmlSerializer. ConnectionTimeout is kept out of
 * XML and is carried instead by ConnectionTimeoutString, whose setter writes back through
 * ConnectionTimeout so that both names are notified. PingCheckInterval is the only property that
 * enforces a range: it applies a lower bound of 30 in both its getter and its setter.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using Interfaces.Network;
using Garvifen.BusinessObjects.ATCommands;
using SettingsConfig.Annotations;

// ReSharper disable once CheckNamespace
namespace SettingsConfig.Sections
{
    /// <summary>
    /// XmlSerializer builds the object with the parameterless constructor, so every field
    /// initialiser below runs first. Any element missing from the serialized document leaves that
    /// default in place.
    /// </summary>
    [Serializable]
    public class NetworkSettings : INotifyPropertyChanged
    {
        #region Data

        /// <summary>
        /// These restart and reset switches have no initialiser, so they start false until they are
        /// assigned or deserialized.
        /// </summary>
        private bool enableRouteUpdating;
        private bool useHibernationRestart;
        private bool useBiosRestart;
        private bool useSuspendRestartMethod;
        private bool enableModemReset;
        private string kioskApiURL = "http://api.example:8088/api";
        private string multimediaFtpURL = "ftp://<user>:<password>@media.example:10001";
        private string multimediaServerURL = "http://media.example/images";
        /// <summary>
        /// Stored as a TimeSpan. The five-minute default is serialized as the XML duration "PT5M"
        /// through ConnectionTimeoutString.
        /// </summary>
        private TimeSpan connectionTimeout = TimeSpan.FromMinutes(5);
        private int retryCount = 10;
        private int biosRestartMinutesTimespan = 0;
        private bool useModem = true;
        private int rebootTimeout = 30;
        /// <summary>
        /// Starts as an empty array rather than null, so callers can enumerate InterfaceSettings
        /// without a null check until someone assigns null.
        /// </summary>
        private NetworkInterfaceSetting[] interfaceSettings = new NetworkInterfaceSetting[]{};
        private int connectionCheckFrequency = 120;
        /// <summary>
        /// Evaluates to 10800, which is ninety times connectionCheckFrequency's default of 120.
        /// Only the product is stored.
        /// </summary>
        private int priorityCheckFrequency = 120 * 90;
        private bool _needGetPhoneNumberFromOperator;

        /// <summary>
        /// Initialised with a new instance so that ModemSettings is non-null on a fresh object. A
        /// deserialized ModemSettings element replaces it.
        /// </summary>
        private SettingsConfig.PPPSettings.ModemSettings modemSettings = new SettingsConfig.PPPSettings.ModemSettings();
        private int sendTimeout = 40;
        private int balanceCheckInterval = 480;
        private int hibernationRestartTimeout = 15;
        private int biosRestartTimeout = 15;
        private int resetConnectionTimeout = 10;

        /// <summary>
        /// Preset command list. The first five entries carry a raw Command string with a Timeout of
        /// 10. The last three carry a USSDCode instead, with CommandName equal to the code and a
        /// Timeout of 20. A serialized ATCommands element is read into a new array and assigned
        /// through the setter, so these presets remain only when that element is absent.
        /// </summary>
        private ATCommandData[] _ATCommands = new ATCommandData[]
                                             {
                                                 new ATCommandData
                                                     {
                                                         CommandName = "Режим тільки 2G",
                                                         Command = "AT^SYSCFG=13,1,3fffffff,0,0",
                                                         Timeout = 10
                                                     },
                                                 new ATCommandData
                                                     {
                                                         CommandName = "Режим перевага 2G",
                                                         Command = "AT^SYSCFG=2,1,3fffffff,0,0",
                                                         Timeout = 10
                                                     },
                                                 new ATCommandData
                                                     {
                                                         CommandName = "Режим тільки 3G",
                                                         Command = "AT^SYSCFG=14,2,3fffffff,0,1",
                                                         Timeout = 10
                                                     },
                                                 new ATCommandData
                                                     {
                                                         CommandName = "Режим перевага 3G",
                                                         Command = "AT^SYSCFG=2,2,3fffffff,0,1",
                                                         Timeout = 10
                                                     },
                                                 new ATCommandData
                                                     {
                                                         CommandName = "Режим увімкнення 2G і 3G",
                                                         Command = "AT^SYSCFG=2,2,3fffffff,0,2",
                                                         Timeout = 10
                                                     },

                                                 new ATCommandData
                                                     {
                                                         CommandName = "*111#",
                                                         USSDCode = "*111#",
                                                         Timeout = 20
                                                     },
                                                 new ATCommandData
                                                     {
                                                         CommandName = "*112#",
                                                         USSDCode = "*112#",
                                                         Timeout = 20
                                                     },
                                                 new ATCommandData
                                                     {
                                                         CommandName = "*121#",
                                                         USSDCode = "*121#",
                                                         Timeout = 20
                                                     },
                                             };

        /// <summary>
        /// Starts at 0, which PingCheckInterval reports as 30 because its getter clamps to
        /// _pingCheckIntervalMin.
        /// </summary>
        private bool _enablePingCheck;
        private int _pingCheckInterval;
        private const int _pingCheckIntervalMin = 30;

        #endregion

        #region Properties

        /// <summary>
        /// Like the other guarded setters, assigning the value already stored returns early and
        /// raises nothing. Only a real change updates the field and notifies under the property's
        /// own name.
        /// </summary>
        public bool EnableModemReset
        {
            get { return enableModemReset; }
            set
            {
                if (value.Equals(enableModemReset))
                    return;

                enableModemReset = value;
                NotifyPropertyChanged("EnableModemReset");
            }
        }

        public bool UseSuspendRestartMethod
        {
            get { return useSuspendRestartMethod; }
            set
            {
                if (value.Equals(useSuspendRestartMethod))
                    return;

                useSuspendRestartMethod = value;
                NotifyPropertyChanged("UseSuspendRestartMethod");
            }
        }

        public bool UseHibernationRestart
        {
            get { return useHibernationRestart; }
            set
            {
                if (value.Equals(useHibernationRestart))
                    return;

                useHibernationRestart = value;
                NotifyPropertyChanged("UseHibernationRestart");
            }
        }

        public bool UseBiosRestart
        {
            get { return useBiosRestart; }
            set
            {
                if (value.Equals(useBiosRestart))
                    return;

                useBiosRestart = value;
                NotifyPropertyChanged("UseBiosRestart");
            }
        }

        /// <summary>
        /// The restart and reset timeouts are plain integers with no range check, so zero or
        /// negative values are stored as given.
        /// </summary>
        public int HibernationRestartTimeout
        {
            get { return hibernationRestartTimeout; }
            set
            {
                if (value == hibernationRestartTimeout)
                    return;

                hibernationRestartTimeout = value;
                NotifyPropertyChanged("HibernationRestartTimeout");
            }
        }

        public int BiosRestartTimeout
        {
            get { return biosRestartTimeout; }
            set
            {
                if (value == biosRestartTimeout)
                    return;

                biosRestartTimeout = value;
                NotifyPropertyChanged("BiosRestartTimeout");
            }
        }

        public int BiosRestartMinutesTimespan
        {
            get { return biosRestartMinutesTimespan; }
            set
            {
                if (value == biosRestartMinutesTimespan)
                    return;

                biosRestartMinutesTimespan = value;
                NotifyPropertyChanged("BiosRestartMinutesTimespan");
            }
        }

        /// <summary>
        /// String == compares contents, so assigning an equal string raises nothing. Null is
        /// accepted and stored like any other value.
        /// </summary>
        public string KioskApiURL
        {
            get { return kioskApiURL; }
            set
            {
                if (kioskApiURL == value)
                    return;

                kioskApiURL = value;
                NotifyPropertyChanged("KioskApiURL");
            }
        }

        public string MultimediaFtpURL
        {
            get { return multimediaFtpURL; }
            set
            {
                if (multimediaFtpURL == value)
                    return;

                multimediaFtpURL = value;
                NotifyPropertyChanged("MultimediaFtpURL");
            }
        }

        public string MultimediaServerURL
        {
            get { return multimediaServerURL; }
            set
            {
                if (multimediaServerURL == value)
                    return;

                multimediaServerURL = value;
                NotifyPropertyChanged("MultimediaServerURL");
            }
        }

        /// <summary>
        /// Excluded from XML because XmlSerializer does not round-trip TimeSpan values.
        /// ConnectionTimeoutString carries this value under the element name ConnectionTimeout
        /// instead.
        /// </summary>
        [XmlIgnore]
        public TimeSpan ConnectionTimeout
        {
            get { return connectionTimeout; }
            set
            {
                if (connectionTimeout == value)
                    return;

                connectionTimeout = value;
                NotifyPropertyChanged("ConnectionTimeout");
                // Also notifies ConnectionTimeoutString, because that property's value is derived
                // from this one and bindings to it would otherwise keep the old text.
                NotifyPropertyChanged("ConnectionTimeoutString");
            }
        }

        public int RebootTimeout
        {
            get { return rebootTimeout; }
            set
            {
                if (rebootTimeout == value)
                    return;

                rebootTimeout = value;
                NotifyPropertyChanged("RebootTimeout");
            }
        }

        /// <summary>
        /// Same change guard as the other setters, written as a positive test instead of an early
        /// return.
        /// </summary>
        public int RetryCount
        {
            get { return retryCount; }
            set
            {
                if (retryCount != value)
                {
                    retryCount = value;
                    NotifyPropertyChanged("RetryCount");
                }
            }
        }

        /// <summary>
        /// There is no equality guard here, so every assignment raises PropertyChanged, even one
        /// that assigns the current value.
        /// </summary>
        public int ConnectionCheckFrequency
        {
            get { return connectionCheckFrequency; }
            set
            {
                connectionCheckFrequency = value;
                NotifyPropertyChanged("ConnectionCheckFrequency");
            }
        }

        /// <summary>
        /// Like ConnectionCheckFrequency, this setter notifies on every assignment whether or not
        /// the value changes.
        /// </summary>
        public int PriorityCheckFrequency
        {
            get { return priorityCheckFrequency; }
            set
            {
                priorityCheckFrequency = value;
                NotifyPropertyChanged("PriorityCheckFrequency");
            }
        }

        /// <summary>
        /// Defaults to true, so the modem is in use unless configuration turns it off.
        /// </summary>
        public bool UseModem
        {
            get { return useModem; }
            set
            {
                if (useModem == value)
                    return;
                
                useModem = value;
                NotifyPropertyChanged("UseModem");
            }
        }

        public bool EnableRouteUpdating
        {
            get { return enableRouteUpdating; }
            set
            {
                if (enableRouteUpdating != value)
                {
                    enableRouteUpdating = value;
                    NotifyPropertyChanged("EnableRouteUpdating");
                }
            }
        }

        /// <summary>
        /// != on arrays compares references. Assigning a new array with equal contents still
        /// notifies, while editing an element of the current array in place raises nothing.
        /// </summary>
        public NetworkInterfaceSetting[] InterfaceSettings
        {
            get { return interfaceSettings; }
            set
            {
                if (interfaceSettings != value)
                {
                    interfaceSettings = value;
                    NotifyPropertyChanged("InterfaceSettings");
                }
            }
        }

        /// <summary>
        /// Only replacing the ModemSettings object notifies here. Changes made inside the current
        /// object raise no event from this class.
        /// </summary>
        public SettingsConfig.PPPSettings.ModemSettings ModemSettings
        {
            get { return modemSettings; }
            set
            {
                if (modemSettings == value)
                    return;

                modemSettings = value;
                NotifyPropertyChanged("ModemSettings");
            }
        }

        /// <summary>
        /// Uses the same reference comparison as InterfaceSettings. Assigning a new array discards
        /// the presets set up in _ATCommands.
        /// </summary>
        public ATCommandData[] ATCommands
        {
            get { return _ATCommands; }
            set
            {
                if (_ATCommands != value)
                {
                    _ATCommands = value;
                    NotifyPropertyChanged("ATCommands");
                }
            }
        }

        public int SendTimeout
        {
            get { return sendTimeout; }
            set
            {
                if (value == sendTimeout)
                    return;

                sendTimeout = value;
                NotifyPropertyChanged("SendTimeout");
            }
        }

        public int BalanceCheckInterval
        {
            get { return balanceCheckInterval; }
            set
            {
                if (value == balanceCheckInterval)
                    return;

                balanceCheckInterval = value;
                NotifyPropertyChanged("BalanceCheckInterval");
            }
        }

        /// <summary>
        /// Defaults to false because the backing field has no initialiser.
        /// </summary>
        public bool NeedGetPhoneNumberFromOperator
        {
            get { return _needGetPhoneNumberFromOperator; }
            set
            {
                if (value == _needGetPhoneNumberFromOperator)
                    return;

                _needGetPhoneNumberFromOperator = value;
                NotifyPropertyChanged("NeedGetPhoneNumberFromOperator");
            }
        }

        public int ResetConnectionTimeout
        {
            get { return resetConnectionTimeout; }
            set
            {
                if (value == resetConnectionTimeout)
                    return;
                
                resetConnectionTimeout = value;
                NotifyPropertyChanged("ResetConnectionTimeout");
            }
        }

        public bool EnablePingCheck
        {
            get { return _enablePingCheck; }
            set
            {
                if (value == _enablePingCheck)
                    return;

                _enablePingCheck = value;
                NotifyPropertyChanged("EnablePingCheck");
            }
        }

        public int PingCheckInterval
        {
            // Clamps on read as well, so a field still at its default of 0 is reported as 30.
            get { return _pingCheckInterval >= _pingCheckIntervalMin ? _pingCheckInterval : _pingCheckIntervalMin; }
            set
            {
                // The guard compares against the stored field, not against the clamped value the
                // getter returns.
                if (value == _pingCheckInterval)
                    return;

                // Values below the minimum are stored as 30. For example, setting 10 stores 30 and
                // still raises PropertyChanged even if 30 was already stored, because 10 differs
                // from the field.
                if (value < _pingCheckIntervalMin)
                {
                    _pingCheckInterval = _pingCheckIntervalMin;
                }
                else
                {
                    _pingCheckInterval = value;
                }
                NotifyPropertyChanged("PingCheckInterval");
            }
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Serialized form of ConnectionTimeout under the element name ConnectionTimeout.
        /// XmlConvert writes an ISO 8601 duration, so five minutes becomes "PT5M", and reading
        /// parses it back.
        /// </summary>
        [XmlElement("ConnectionTimeout")]
        public string ConnectionTimeoutString
        {
            get { return XmlConvert.ToString(ConnectionTimeout); }
            // Assigns through ConnectionTimeout rather than the field, so the change guard and
            // both notifications apply. A malformed string makes XmlConvert.ToTimeSpan throw a
            // FormatException.
            set { ConnectionTimeout = XmlConvert.ToTimeSpan(value); }
        }

        #endregion
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            // Raises the event only when at least one handler is subscribed. The name passed must
            // match the property name exactly for bindings to react.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
