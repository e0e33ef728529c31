using System;
using Interfaces.Device;
using Interfaces.Device.Builders;

namespace DeviceManager.Builders
{
    /// <summary>
    /// A device that finds itself (its own Search); Open tells whether it is connected.
    /// </summary>
    public abstract class AutoSearchDeviceBuilder<TDevice> : IAutoSearchDeviceBuilder<TDevice> where TDevice : IDevice
    {
        private readonly Func<bool> _search;

        protected AutoSearchDeviceBuilder(TDevice device, Func<bool> search)
        {
            Device = device;
            _search = search;
        }

        public TDevice Device { get; }

        public bool IsBusy => false;

        public bool Open(bool needPing) => Device.IsInitialized;

        public bool Search() => _search();
    }
}
