/*
 * Holds service-menu options. Only UsePopUpForConfirmExitFromServiceMenu notifies on change; the
 * card-login switches are plain auto-properties.
 */
using System.ComponentModel;

// ReSharper disable once CheckNamespace
namespace SettingsConfig.Sections
{
    using SettingsConfig.Annotations;

    public class ServiceMenuSettings: INotifyPropertyChanged
    {
        private bool _usePopUpForConfirmExitFromServiceMenu;
        public bool UsePopUpForConfirmExitFromServiceMenu
        {
            get
            {
                return _usePopUpForConfirmExitFromServiceMenu;
            }
            set
            {
                if (_usePopUpForConfirmExitFromServiceMenu != value)
                {
                    _usePopUpForConfirmExitFromServiceMenu = value;
                    NotifyPropertyChanged("UsePopUpForConfirmExitFromServiceMenu");
                }
            }
        }

        /// <summary>
        /// Service-card login (bank card tapped on the NFC reader): off, PIN required, wallet tokens allowed.
        /// </summary>
        public bool CardLoginDisabled { get; set; }

        /// <summary>
        /// Starts true, so a PIN is required unless configuration turns it off. None of the three
        /// card-login properties raise PropertyChanged, so a bound view sees a new value only when
        /// it reads the property again.
        /// </summary>
        public bool CardLoginRequirePin { get; set; } = true;

        public bool CardLoginAllowTokens { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
