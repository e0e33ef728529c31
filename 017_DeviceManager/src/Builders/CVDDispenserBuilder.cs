using CVDDispenser;
using Interfaces.Device.Builders;
using Interfaces.Device.Dispenser.CVD;

namespace DeviceManager.Builders
{
    /// <summary>
    /// Opens the CVD dispenser on the COM port the search manager offers; the last port that answered is
    /// tried first on the next Open.
    /// </summary>
    public class CVDDispenserBuilder : IComPortDeviceBuilder<ICVDDispenser>
    {
        private readonly CVDDispenser.CVDDispenser _device;
        private string _portName;

        public CVDDispenserBuilder(ICVDDispenser device)
        {
            _device = (CVDDispenser.CVDDispenser)device;
        }

        public ICVDDispenser Device => _device;

        public bool IsBusy => false;

        public bool Open(bool needPing) => _portName != null && _device.Open(_portName);

        public bool Open(string portName, bool needPing)
        {
            if (!_device.Open(portName))
                return false;

            _portName = portName;
            return true;
        }
    }
}
