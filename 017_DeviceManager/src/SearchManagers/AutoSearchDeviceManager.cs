using Interfaces.DB;
using Interfaces.Device;
using Interfaces.Device.Builders;

namespace DeviceManager.SearchManagers
{
    /// <summary>
    /// Leaves the search to the builder, for devices that find themselves (USB, library search).
    /// </summary>
    public class AutoSearchDeviceManager<TDevice> : DeviceSearchManager<TDevice> where TDevice : IDevice
    {
        private readonly IAutoSearchDeviceBuilder<TDevice> _builder;

        public AutoSearchDeviceManager(IAutoSearchDeviceBuilder<TDevice> builder, IDBKioskDeviceManager kioskDeviceManager) : base(builder, kioskDeviceManager)
        {
            _builder = builder;
        }

        protected override bool SearchDevice()
        {
            return _builder.Search();
        }
    }
}
