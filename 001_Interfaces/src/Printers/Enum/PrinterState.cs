namespace Interfaces.Printers.Enum
{
    /// <summary>
    /// Indefinite is zero, so a default value is neither online nor offline.
    /// </summary>
    public enum PrinterState
    {
        PrinterStateIndefinite = 0,
        PrinterStateOnline = 1,
        PrinterStateOffline = 2
    }
}
