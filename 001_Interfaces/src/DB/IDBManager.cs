using System;
using System.Security.Cryptography.X509Certificates;
using Interfaces.DB.Events;
using Interfaces.Device;

namespace Interfaces.DB
{
    public interface IDBManager
    {
        void ChangePassword(string serial, X509Certificate2 cert);

        void ChangePassword(X509Certificate2 cert);

        string ConnectionString { get; }

        event EventHandler<DbErrorArgs> DbError;

        bool HasError { get; set; }

        /// <summary>
        /// withoutCert is optional and false by default.
        /// </summary>
        void Recreate(bool withoutCert=false);

        void Vacuum();

        /// <summary>
        /// These signatures match IDBKioskDeviceManager exactly, so one class can implement both
        /// interfaces with the same methods.
        /// </summary>
        bool AddToKioskDevices( DeviceType deviceType, string deviceModel, string deviceSerial, string deviceDescription, bool сheckLastNonEmptySerialNumber = false, string extraParams = null);

        bool AddToKioskDevices( DeviceType deviceType, string deviceModel, string deviceSerial, string deviceDescription, out int usedDevType, bool сheckLastNonEmptySerialNumber = false, string extraParams = null, params DeviceType[] filterType);

        string GetLastSerial(DeviceType deviceType, bool getLastNonEmptyEerialNumber = false);

        /// <summary>True when the database was made for the terminal with this id.</summary>
        bool CheckForCompatibility(int terminalId);

        void TestConnection();

        /// <summary>Brings the database structure up to the program's version.</summary>
        void UpdateDbStructure(out int oldVersion, out int newVersion);
    }
}
