using System;

namespace RemoteController.Model
{
    /// <summary>Shutdown schedule sent by the server; a null field keeps the local value.</summary>
    public class TerminalActivity
    {
        public bool? ShutDownEnabled { get; set; }
        public bool? ShutDownEventEnabled { get; set; }
        public TimeSpan? ShutDownEventTime { get; set; }
        public TimeSpan? ShutDownEventEndTime { get; set; }
    }
}
