namespace Interfaces.ClientService
{
    /// <summary>
    /// Names of client service variables that the dispatcher sets for the payment modules.
    /// </summary>
    public static class ClientServiceVariableKeys
    {
        /// <summary>"True" keeps the kiosk lock (and its dialog) open after the requisites validation.</summary>
        public const string DoNotCloseKioskLock = "DoNotCloseKioskLock";
    }
}
