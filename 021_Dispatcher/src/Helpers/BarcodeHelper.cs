/*
 * Turns the kiosk's barcode reader on or off and remembers in a static flag whether scanning is
 * active. The device search manager and the settings are resolved once and shared by all callers.
 * Turning the reader on needs the global setting and a found device, and the service overload also
 * needs that service's dictionary flag; the reader is then opened, set to the service page
 * illumination and started before the flag is set. Turning it off restores the configured
 * illumination, stops scanning and closes the reader, but only when it is initialized. The
 * parameterless overload also searches for a device when none has been found.
 */
using Interfaces;
using Interfaces.BarcodeReader;
using Interfaces.BarcodeReader.Enums;
using Interfaces.ClientService;
using Interfaces.Device;
using log4net;
using Garvifen.BusinessObjects;
using SettingsConfig;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Helpers
{
    public static class BarcodeHelper
    {
        /// <summary>
        /// Both static fields are resolved once, when the class is first used.
        /// </summary>
        static IDeviceSearchManager<IBarcodeReader> _barcodeReader = DependencyManager.Resolve<IDeviceSearchManager<IBarcodeReader>>();
        static Settings _settings = DependencyManager.Resolve<SettingsManager>().Settings;

        public static IDeviceSearchManager<IBarcodeReader> BarcodeDevice
        {
            get { return _barcodeReader; }
        }

        public static IBarcodeReader BarcodeReader
        {
            // Null when the manager or its device is missing; callers compare the found flag with
            // true, so a null reader counts as not found.
            get { return _barcodeReader?.Device; }
        }

        /// <summary>
        /// Set to true only after a successful open and scan start; while it is true, later enable
        /// calls return at once and do not reopen the device.
        /// </summary>
        static bool _barcodeReaderUsed = false;

        public static void ApplyServicePageSettings(IClientService service=null)
        {
            if (BarcodeReader?.ІsFound != true)
                return; 

            service = service == null ? Context.ModuleContext.ClientServiceManager.CurrentItem : service;
            // The service page settings only switch the illumination to the hardware sensor mode.
            BarcodeReader.ChangeSettingsUseBatch(BarcodeReader.GetSetIlluminationCommand(Illumination.HardwareSensor));
        }

        public static void RestoreDefaultSettings()
        {
            if (BarcodeReader?.ІsFound != true)
                return;
            // Puts back the illumination from global settings, undoing ApplyServicePageSettings
            // before the reader is closed.
            BarcodeReader.ChangeSettingsUseBatch(BarcodeReader.GetSetIlluminationCommand(_settings.BarcodeReaderSettings.Illumination));
        }

        public static void ChangeSettings(char[] command)
        {
            if (BarcodeReader?.ІsFound != true)
                return;
            BarcodeReader.ChangeSettingsUseBatch(command);
        }

        public static bool UseBarcodeReader(bool useBarcodeReader, IClientService service = null)
        {
            // If the reader is already active, repeated enable requests return true without
            // touching the device.
            if (useBarcodeReader && _barcodeReaderUsed)
                return _barcodeReaderUsed;

            if (useBarcodeReader)
            {
                service = service == null ? Context.ModuleContext.ClientServiceManager.CurrentItem : service;
                // Five conditions must all hold: the global setting, a found device, a search
                // manager, a service, and that service's UseBarcodeReader entry, which defaults to
                // false.
                if (_settings.BarcodeReaderSettings.UseBarcodeReader && BarcodeReader?.ІsFound == true && BarcodeDevice != null && service != null && Context.ModuleContext.ServiceDictionary.GetValue<bool>(service.ServiceId, "BarcodeReader", "UseBarcodeReader", false))
                {
                    // The order is open, then apply illumination, then start scanning; the flag
                    // becomes true only if the open succeeds.
                    if (BarcodeDevice.Open(false))
                    {
                        ApplyServicePageSettings();
                        BarcodeReader.StartScan();
                        return _barcodeReaderUsed = true; 
                    }
                }
                return _barcodeReaderUsed = false;
            }
            else
            {
                // Disable path: only an initialized reader is reset and closed, but the flag is
                // cleared in every case.
                if (BarcodeReader?.IsInitialized == true)
                {
                    RestoreDefaultSettings();
                    BarcodeReader.StopScan();
                    BarcodeReader.Close();
                }
            }

            return _barcodeReaderUsed = false;
        }

        public static bool UseBarcodeReader()
        {
            // Unlike the other overload, there is no per-service check; re-reading the global
            // setting means a switched-off setting falls through to the shutdown below.
            if (_barcodeReaderUsed && _settings.BarcodeReaderSettings.UseBarcodeReader)
                return true;

            // Searches only when the setting is on and no device has been found yet, so the check
            // below can succeed on this same call.
            if (_settings.BarcodeReaderSettings.UseBarcodeReader && BarcodeReader?.ІsFound != true)
                BarcodeDevice.Search();//знаходимо штрихрідер
            if (_settings.BarcodeReaderSettings.UseBarcodeReader && BarcodeReader?.ІsFound == true && BarcodeDevice != null)
            {
                if (BarcodeDevice.Open(false))
                {
                    ApplyServicePageSettings();
                    BarcodeReader.StartScan();
                    return _barcodeReaderUsed = true;
                }
            }
            // Reached when the setting is off, no device is found or the open failed; an
            // initialized reader is shut down.
            if (BarcodeReader?.IsInitialized == true)
            {
                RestoreDefaultSettings();
                BarcodeReader.StopScan();
                BarcodeReader.Close();
            }
            return _barcodeReaderUsed = false;
        }

    }
}
