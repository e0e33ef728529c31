// Plain stand-in for the CVD card dispenser driver: no dispenser can be had here, so Open finds
// none and nothing is released.
using Interfaces.Device;
using Interfaces.Device.Dispenser.CVD;

namespace CVDDispenser
{
    public class CVDDispenser : ICVDDispenser
    {
        public DeviceType DeviceType => DeviceType.Dispenser;

        public bool IsInitialized => false;

        public bool Filled => false;

        public bool Open(string portName) => false;

        public bool Release() => false;

        public string GetModel() => null;

        public string GetSerial() => null;

        public void Close()
        {
        }
    }
}
