using Garvifen.BusinessObjects;
using Interfaces.Device;

namespace Interfaces.DB
{
    public interface IDBKioskDeviceManager
    {
        bool AddToKioskDevices(DeviceType deviceType, string deviceModel, string deviceSerial, string deviceDescription, bool сheckLastNonEmptySerialNumber = false, string extraParams = null);

        /// <summary>
        /// Also reports the device type it used through usedDevType. filterType is a params array,
        /// so it must stay the last parameter.
        /// </summary>
        bool AddToKioskDevices(DeviceType deviceType, string deviceModel, string deviceSerial, string deviceDescription, out int usedDevType, bool сheckLastNonEmptySerialNumber = false, string extraParams = null, params DeviceType[] filterType);

        KioskDevices GetKioskDevicesBySerial(int devType, string serial);

        string GetLastSerial(DeviceType deviceType, bool getLastNonEmptyEerialNumber = false);

        KioskDevices KioskDevices { get; }

        void SetTimeRemove(DeviceType deviceType);

        void UpdateLastInteractionTime(int kioskDevId, string serial);

        bool HasError { get; }
    }
}
