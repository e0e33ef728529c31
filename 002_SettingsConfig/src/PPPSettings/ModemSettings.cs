using System;
using SettingsConfig.Sections;

namespace SettingsConfig.PPPSettings
{
    /// <summary>
    /// GPRS modem section of NetworkSettings. Setters notify only on a real change.
    /// </summary>
    [Serializable]
    public class ModemSettings : SettingsSection
    {
        private string _brand;
        private bool _isConfiguredManually;
        private bool _enableModemReset;
        private bool _needGetPhoneNumberFromOperator;

        /// <summary>
        /// Name of the operator entry in gprs.config used when no entry matches the SIM's
        /// MCC/MNC.
        /// </summary>
        public string Brand { get { return _brand; } set { Set(ref _brand, value); } }

        public bool IsConfiguredManually { get { return _isConfiguredManually; } set { Set(ref _isConfiguredManually, value); } }

        public bool EnableModemReset { get { return _enableModemReset; } set { Set(ref _enableModemReset, value); } }

        public bool NeedGetPhoneNumberFromOperator { get { return _needGetPhoneNumberFromOperator; } set { Set(ref _needGetPhoneNumberFromOperator, value); } }
    }
}
