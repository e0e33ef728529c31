namespace Garvifen.BusinessObjects.SystemEvent
{
    /// <summary>
    /// What a system task does. Hibernate is the sleep task, Hybernate the hibernation task.
    /// </summary>
    public enum SystemEventType
    {
        Shutdown,
        Hibernate,
        Hybernate,
        NotEnoughMemory,
        DisplayOff,
        RestartOnClicks
    }
}
