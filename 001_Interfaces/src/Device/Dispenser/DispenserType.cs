namespace Interfaces.Device.Dispenser
{
    /// <summary>
    /// Dispenser models the terminal can work with (DeviceSettings.DispenserType names one).
    /// </summary>
    public enum DispenserType
    {
        CVD
    }
}
