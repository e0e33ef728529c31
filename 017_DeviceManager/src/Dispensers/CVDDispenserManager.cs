/*
 * Exposes a CVD dispenser as an IDispenserManager: Release goes through the base class's
 * open-run-close SendCommand, Filled reads the device directly, and the barcode and retain members
 * do nothing.
 */
using DeviceManager.Pos;
using Interfaces;
using Interfaces.Device;
using Interfaces.Device.Dispenser;
using Interfaces.Device.Dispenser.CVD;
using log4net;

namespace DeviceManager.Dispensers
{
    public class CVDDispenserManager : DeviceManagerBase<ICVDDispenser>, IDispenserManager
    {
        private readonly IServiceParametersProvider _serviceParametersProvider;
        private readonly IDeviceSearchManager<ICVDDispenser> _deviceManager;
        public static DispenserType DispenserType => DispenserType.CVD;

        public CVDDispenserManager(IDeviceSearchManager<ICVDDispenser> deviceManager, IServiceParametersProvider serviceParametersProvider) : base(deviceManager)
        {
            _deviceManager = deviceManager;
            _serviceParametersProvider = serviceParametersProvider;
        }

        public void Dispose()
        {
            _deviceManager.Device.Close();
        }

        public bool Release()
        {
            // Yields false when the device cannot be opened or opening throws, since errorResult
            // is left at its default.
            var result = SendCommand(() => _deviceManager.Device.Release(), out var sent, default);
            return result;
        }

        public bool Filled => _deviceManager.Device.Filled;
        /// <summary>
        /// True only when the ServiceIdentity parameter equals "CardDispenser" exactly, using a
        /// case-sensitive ordinal comparison.
        /// </summary>
        public bool ReleaseRequired => _serviceParametersProvider.GetValue<string>("ServiceIdentity") == "CardDispenser";

        public bool ReadCardBarcodeRequired => false;
        public void Retain()
        {
        }

        public bool ReadCardBarcode()
        {
            return false;
        }
    }
}
