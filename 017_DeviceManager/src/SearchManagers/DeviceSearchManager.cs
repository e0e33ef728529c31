using System;
using Garvifen.BusinessObjects.Enums;
using Interfaces;
using Interfaces.DB;
using Interfaces.Device;
using Interfaces.Device.Builders;
using log4net;

namespace DeviceManager.SearchManagers
{
    /// <summary>
    /// Hands out the device that its builder makes, opens it where it was last found, searches for it
    /// and records it among the kiosk's devices. At start-up (IInitializable) the device is opened where
    /// it was last found, or else searched for.
    /// </summary>
    public abstract class DeviceSearchManager<TDevice> : IDeviceSearchManager<TDevice>, IInitializable where TDevice : IDevice
    {
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(TDevice).Name + "SearchManager");

        private readonly IDeviceBuilder<TDevice> _builder;
        private readonly IDBKioskDeviceManager _kioskDeviceManager;
        private readonly object _locker = new object();

        protected DeviceSearchManager(IDeviceBuilder<TDevice> builder, IDBKioskDeviceManager kioskDeviceManager)
        {
            _builder = builder;
            _kioskDeviceManager = kioskDeviceManager;
        }

        public TDevice Device => _builder.Device;

        public bool IsBusy => _builder.IsBusy;

        public InitializePriority InitPriority => InitializePriority.Other;

        public bool IsInitialized { get; private set; }

        public bool Open(bool needPing)
        {
            lock (_locker)
            {
                return _builder.Open(needPing);
            }
        }

        public void Close()
        {
            Device.Close();
        }

        /// <summary>
        /// An open device is closed first, so the search does not take its old place for a new one.
        /// </summary>
        public bool Search()
        {
            lock (_locker)
            {
                Close();
                var found = SearchDevice();
                Logger.Info($"{typeof(TDevice).Name} {(found ? string.Empty : "not ")}found.");
                return found;
            }
        }

        protected abstract bool SearchDevice();

        public void CheckDevice()
        {
            if (!Device.IsInitialized)
                return;

            var model = Device.GetModel();
            _kioskDeviceManager.AddToKioskDevices(Device.DeviceType, model, Device.GetSerial(), model, true);
        }

        public bool Initialize()
        {
            try
            {
                IsInitialized = Open(false) || Search();
                if (IsInitialized)
                    CheckDevice();
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
            }

            return IsInitialized;
        }

        public void Uninitialize()
        {
            IsInitialized = false;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
