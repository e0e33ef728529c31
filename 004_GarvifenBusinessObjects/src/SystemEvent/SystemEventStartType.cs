namespace Garvifen.BusinessObjects.SystemEvent
{
    /// <summary>
    /// What starts a system task.
    /// </summary>
    public enum SystemEventStartType
    {
        Time,
        Interval,
        Events,
        SpecifiedTimeInterval,
        Com
    }
}
