namespace RemoteController.Model
{
    /// <summary>NetworkSettings as the server sends them; a null value keeps the local one.</summary>
    public class NetworkConfiguration
    {
        /// <summary>
        /// Nullable members let the server change one setting without resending the rest.
        /// </summary>
        public bool? EnableModemReset { get; set; }
        public bool? UseSuspendRestartMethod { get; set; }
        public bool? UseHibernationRestart { get; set; }
        public bool? UseBiosRestart { get; set; }
        public int? HibernationRestartTimeout { get; set; }
        public int? BiosRestartTimeout { get; set; }
        public int? BiosRestartMinutesTimespan { get; set; }
        /// <summary>
        /// A null address keeps the local one. No format check is made here.
        /// </summary>
        public string KioskApiURL { get; set; }
        public string MultimediaFtpURL { get; set; }
        public string MultimediaServerURL { get; set; }
        public int? RebootTimeout { get; set; }
        public int? RetryCount { get; set; }
        public int? ConnectionCheckFrequency { get; set; }
        public int? PriorityCheckFrequency { get; set; }
        public bool? UseModem { get; set; }
        public bool? EnableRouteUpdating { get; set; }
        public int? SendTimeout { get; set; }
        public int? BalanceCheckInterval { get; set; }
        public bool? NeedGetPhoneNumberFromOperator { get; set; }
        public int? ResetConnectionTimeout { get; set; }
        public bool? EnablePingCheck { get; set; }
        public int? PingCheckInterval { get; set; }
        /// <summary>
        /// Kept as text, as the server sends it.
        /// </summary>
        public string ConnectionTimeoutString { get; set; }
    }
}
