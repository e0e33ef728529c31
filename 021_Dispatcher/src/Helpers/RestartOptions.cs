namespace Dispatcher.Helpers
{
    /// <summary>
    /// What WindowsController.ExitWindows does with the computer.
    /// </summary>
    public enum RestartOptions
    {
        Reboot,
        ShutDown
    }
}
