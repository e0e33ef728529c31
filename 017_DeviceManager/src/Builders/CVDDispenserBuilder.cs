using CVDDispenser;
using Interfaces.Device.Dispenser.CVD;

namespace DeviceManager.Builders
{
    /// <summary>
    /// Opens the CVD dispenser on the COM port the search manager offers.
    /// </summary>
    public class CVDDispenserBuilder : ComPortDeviceBuilder<ICVDDispenser>
    {
        public CVDDispenserBuilder(ICVDDispenser device) : base(device, ((CVDDispenser.CVDDispenser)device).Open)
        {
        }
    }
}
