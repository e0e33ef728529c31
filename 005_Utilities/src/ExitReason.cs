namespace Utilities
{
    /// <summary>
    /// The exit code the dispatcher ends with; App reads it on exit to restart the program or the
    /// computer, or to switch it off. Names that mean the same code share its value.
    /// </summary>
    public enum ExitReason
    {
        OFF = 0,
        DISPATCHER = 1,
        DISPATCHER_RESTART = DISPATCHER,
        Restart = DISPATCHER,
        RestartApp = DISPATCHER,
        Kiosk = DISPATCHER,
        UpdatedFromNet = DISPATCHER,
        PC = 2,
        PC_RESTART = PC,
        RebootOs = PC,
        RebootSystem = PC,
        PC_SHUTDOWN = 3,
        Shutdown = PC_SHUTDOWN,
        ExitWindows = PC_SHUTDOWN,
        BIOS = 4,
        BIOS_SHUTDOWN = BIOS,
        OFF_WITH_CUSTOM_DELAY_START = 5,
        Updating = 6,
        UpdatedFromNetNoLostSessionNoReloader = 7
    }
}
