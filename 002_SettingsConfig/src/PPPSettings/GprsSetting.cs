using System;

namespace SettingsConfig.PPPSettings
{
    /// <summary>
    /// Connection data of one mobile operator, found by its MCC and MNC.
    /// </summary>
    [Serializable]
    public class GprsSetting
    {
        public string Name { get; set; }

        public string MCC { get; set; }

        public string MNC { get; set; }

        public string InitializeCommand { get; set; }

        public string Number { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// USSD commands asking for the balance, joined by '|'.
        /// </summary>
        public string BalanceCommands { get; set; }

        /// <summary>
        /// USSD commands asking for the SIM's phone number, joined by '|'.
        /// </summary>
        public string PhoneNumberCommands { get; set; }
    }
}
