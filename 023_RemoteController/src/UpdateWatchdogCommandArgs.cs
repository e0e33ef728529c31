namespace RemoteController
{
    /// <summary>Where to install the watchdog from, and how long to wait for the installer.</summary>
    public class UpdateWatchdogCommandArgs
    {
        public string WinXpInstallUrl { get; set; }
        public string WinInstallUrl { get; set; }
        /// <summary>Seconds.</summary>
        public int? WaitTime { get; set; }
    }
}
