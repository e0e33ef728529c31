namespace Interfaces.Printers.Enum
{
    /// <summary>
    /// CoverStateClose is zero, so a default value reads as closed.
    /// </summary>
    public enum CoverState
    {
        CoverStateClose,
        CoverStateOpen,
        // Names the callers use for the same states.
        Close = CoverStateClose,
        Closed = CoverStateClose,
        Ok = CoverStateClose,
        Norm = CoverStateClose,
        Open = CoverStateOpen,
        Opened = CoverStateOpen
    }
}
