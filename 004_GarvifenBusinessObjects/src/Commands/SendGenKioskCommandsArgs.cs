using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Commands
{
    /// <summary>
    /// Commands the service menu queues for the kiosk on the server, with the user who asked.
    /// </summary>
    public class SendGenKioskCommandsArgs
    {
        public int? UserId { get; set; }
        public List<KioskCommandArgs> Command { get; set; }
    }
}
