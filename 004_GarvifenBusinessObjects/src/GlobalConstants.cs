using System.Collections.Generic;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Names of values kept in the client service manager's global variables.
    /// </summary>
    public static class GlobalConstants
    {
        /// <summary>
        /// The client identification (phone confirmation) state: the code sender and the
        /// confirmation methods already used. Cleared together when the identification is reset.
        /// </summary>
        public static readonly HashSet<string> ClientIdentificationVariables = new HashSet<string>
        {
            "CodeSender",
            "CallCnsUsed",
            "CallYourselfUsed",
            "TelegramCnsUsed",
            "ForceCnsMethodUsed",
            "try_send_telegram_code",
            "hide_used_cns_method_buttons"
        };
    }
}
