namespace Interfaces.Printers.Enum
{
    /// <summary>
    /// CoverStateClose is zero, so a default value reads as closed.
    /// </summary>
    public enum CoverState
    {
        CoverStateClose,
        CoverStateOpen
    }
}
