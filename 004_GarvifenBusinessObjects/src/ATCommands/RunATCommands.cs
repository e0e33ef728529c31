using System.Collections.Generic;

namespace Garvifen.BusinessObjects.ATCommands
{
    /// <summary>The AT commands a server command asks the modem to run, in order.</summary>
    public class RunATCommands
    {
        public List<ATCommandData> Commands { get; set; }

        /// <summary>A command the modem answers with an error stops the rest.</summary>
        public bool StopСommandExecutionAfterAnError { get; set; }
    }
}
