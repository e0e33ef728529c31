using System;

namespace Garvifen.BusinessObjects.Kiosk
{
    /// <summary>
    /// A command the server queued for the kiosk, and the status the kiosk reports back for it.
    /// </summary>
    public class KioskCommand
    {
        public int KioskCommandID { get; set; }
        public int KioskID { get; set; }
        public int CommandID { get; set; }

        /// <summary>
        /// Arguments as "name=value;" pairs, e.g. "user_id=-1;".
        /// </summary>
        public string RawArgs { get; set; }

        public bool? ExecutedSuccess { get; set; }
        public DateTime? ExecutedTime { get; set; }
        public string ErrorMessage { get; set; }
    }
}
