using System;

namespace Garvifen.BusinessObjects.ATCommands
{
    /// <summary>
    /// A preset modem command: an AT command or a USSD code, sent from the service menu.
    /// </summary>
    [Serializable]
    public class ATCommandData
    {
        public string CommandName { get; set; }

        public string Command { get; set; }

        public string USSDCode { get; set; }

        /// <summary>
        /// Seconds to wait for the modem's answer.
        /// </summary>
        public int? Timeout { get; set; }

        public override string ToString()
        {
            return CommandName;
        }
    }
}
