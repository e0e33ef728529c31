/*
 * Fronts the POS payment terminal. Terminal operations run through the base SendCommand: Purchase
 * and GetPreConfirmInfo leave a connection they opened in place, while Ping, firmware update,
 * connection check, model, serial and Confirm close theirs. When Open succeeds, the terminal's
 * serial is reconciled against the kiosk device records, and that serial is cached in a static
 * field shared by all instances. Device payment-state events are re-raised as this manager's own,
 * Activate and Deactivate register the ECR COM library via ComAssemblyManager, and Initialize runs
 * a one-time device search after start when a stored flag asks for it.
 */
using System;
using System.IO;
using Utilities;
using Interfaces;
using Interfaces.DB;
using Interfaces.Device;
using Interfaces.Event;
using Interfaces.PosTerminal;
using Interfaces.PosTerminal.Events;
using Interfaces.PosTerminal.Models;
using log4net;
using Garvifen.BusinessObjects.Event;
using LocalStorage;
using SettingsConfig;
using Garvifen.BusinessObjects.Enums;

namespace DeviceManager.Pos
{
    public class PosPaymentManager : DeviceManagerBase<IPosTerminal>, IPosPaymentManager
    {
        private readonly IDBEventManager _eventManager;
        private readonly SettingsManager _settingsManager;
        private readonly IDeviceSearchManager<IPosTerminal> _posTerminal;
        private readonly IDBKioskDeviceManager _dBKioskDeviceManager;
        /// <summary>
        /// Static, so the cached serial is shared by every instance and outlives any one of them.
        /// </summary>
        static private string _lastSerial;
        private static StorageManager _storageManager;

        private static string EcrLibPath
        {
            // Resolved against the current working directory, which need not be the executable's
            // folder.
            get { return Path.Combine(Environment.CurrentDirectory, "ECRcommX.dll"); }
        }
        protected StorageManager StorageManager
        {
            // Resolved on first use and then held in the static field for all instances.
            get { return _storageManager ?? (_storageManager = DependencyManager.Resolve<StorageManager>()); }
        }

        public string LastSerial
        {
            get => _lastSerial;
            private set
            {
                _lastSerial = value;
            }
        }

        public bool IsPreConfirmationSupported => DeviceManager.Device.IsPreConfirmationSupported;
        public string LibVersion => DeviceManager.Device.LibVersion;

        public event EventHandler<PaymentStateEventArgs> PaymentStateChanged;

        public PosPaymentManager(IDBEventManager eventManager, SettingsManager settingsManager, IDBKioskDeviceManager dBKioskDeviceManager, IDeviceSearchManager<IPosTerminal> posTerminal) : base(posTerminal)
        {
            _eventManager = eventManager;
            _settingsManager = settingsManager;
            _posTerminal = posTerminal;
            _dBKioskDeviceManager = dBKioskDeviceManager;

            posTerminal.Device.PaymentStateChanged -= PosTerminalOnPaymentStateChanged;
            // Pairing -= with += keeps this instance from being subscribed twice to the same
            // device event.
            posTerminal.Device.PaymentStateChanged += PosTerminalOnPaymentStateChanged;
        }

        private bool UsePos => _settingsManager.Settings.DeviceSettings.UsePosTerminal;

        /// <summary>
        /// Always false when POS use is switched off in settings, whatever the device reports.
        /// </summary>
        public bool IsBusy => UsePos && DeviceManager.IsBusy;

        public InitializePriority InitPriority => InitializePriority.HighAvailability;

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// попытка соедениться с POS для получения информации 
        /// если в настройках UsePosTerminal, то засылаем успешное (или не проч) событие в журнал
        /// </summary>
        public bool Ping()
        {
            // The false here is errorResult, so closePort keeps its default and a connection
            // opened just for the ping is closed again.
            var result = SendCommand(() => DeviceManager.Device.Ping(), out var sent, false);

            // The result is also false when the terminal could not be opened or opening threw.
            if (_settingsManager.Settings.DeviceSettings.UsePosTerminal)
                _eventManager.AddToEventLogOnBackground(EventSource.DevicePos, result ? EventCode.PosPingSuccess : EventCode.PosPingError);

            return result;
        }

        /// <summary>
        /// попытка открыть поток связи с POS для дальнейшей работы
        /// если в настройках UsePosTerminal, то засылаем успешное (или не проч) событие в журнал
        /// </summary>
        /// <param name="isOpenForPayment"></param>
        /// <param name="needPing"></param>
        public bool Open(bool isOpenForPayment = false, bool needPing = false)
        {
            // The payment flag is set before opening and cleared again below if opening fails, so
            // a failed open never leaves it set.
            if (isOpenForPayment)
                DeviceManager.Device.SetPaymentOperation();

            // An already initialized device skips Open, and needPing then only affects the event
            // logging below.
            var result = DeviceManager.Device.IsInitialized || DeviceManager.Open(needPing);
            // On success the serial is checked against the kiosk device records; on failure
            // SetTimeRemove is called for this device type.
            if (result)
                CheckSerial();
            else
                _dBKioskDeviceManager.SetTimeRemove(DeviceManager.Device.DeviceType);

            if (isOpenForPayment && !result)
                DeviceManager.Device.UnsetPaymentOperation();

            // Unlike Ping, an event is written only when needPing was requested.
            if (_settingsManager.Settings.DeviceSettings.UsePosTerminal && needPing)
                _eventManager.AddToEventLogOnBackground(EventSource.DevicePos, result ? EventCode.PosPingSuccess : EventCode.PosPingError);

            return result;
        }

        /// <summary>
        /// Установить библиотеки поддержки POS терминалов
        /// </summary>
        public bool Activate()
        {
            try
            {
                if (File.Exists(EcrLibPath))
                {
                    return ComAssemblyManager.Register(EcrLibPath);
                }
                Logger.Error("File.Exists(" + EcrLibPath + ") = false");
                return false;
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Удалить библиотеки поддержки POS терминалов 
        /// </summary>
        public bool Deactivate()
        {
            try
            {
                // Without the existence check that Activate does, a missing file shows up as
                // LoadLibrary failing, which makes Unregister return false.
                return ComAssemblyManager.Unregister(EcrLibPath);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Обновление прошивки POS терминала 
        /// </summary>
        public bool UpdateFirmware()
        {
            var res = SendCommand(() => DeviceManager.Device.UpdateFirmware(), out var sent, false);
            return res;
        }

        /// <summary>
        /// принудительно прервать текущую операцию
        /// </summary>
        public void Abort()
        {
            // Bypasses SendCommand, so nothing is opened or closed and exceptions from the device
            // reach the caller.
            DeviceManager.Device.Abort();
        }

        /// <summary>
        /// проверка связи POS с EFT сервером
        /// </summary>
        public bool CheckConnection()
        {
            // As in Ping, false is errorResult, so the port is closed afterwards if this call
            // opened it.
            var res = SendCommand(() => DeviceManager.Device.CheckConnection(60), out var sent, false);
            return res;
        }

        /// <summary>
        /// узнать тип POS устройства
        /// </summary>
        public string GetModel()
        {
            return SendCommand(() => DeviceManager.Device.GetModel(), out var sent, null);
        }

        /// <summary>
        /// узнать серийный номер POS устройства
        /// </summary>
        public string GetSerial()
        {
            // LastSerial is overwritten even with null on failure, which makes CheckSerial fetch
            // it again next time.
            return LastSerial = SendCommand(() => DeviceManager.Device.GetSerial(), out var sent, null);
        }

        public PaymentOperationResult Purchase(decimal sum, decimal commissionSum, byte merchantId, Func<PreConfirmInfo, bool> preConfirmValidation = null)
        {
            try
            {
                // A result of 999 comes back when the terminal cannot be opened. A result of 1000
                // comes back only when an exception escapes SendCommand, which happens when the
                // device was already initialized. An exception during or after an open attempt is
                // caught inside SendCommand and yields null. closePort is false, so a connection
                // opened here stays open.
                return SendCommand(() =>
                {
                    Logger.Info("Performing Purchase..");
                    return DeviceManager.Device.Purchase(sum, commissionSum, merchantId, preConfirmValidation);
                }, out var sent, new PaymentOperationResult(false, 999), false);
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка. POS терминал не готов принимать платежи.");
                Logger.Error(ex.Message, ex);
                // Logged synchronously, unlike the background logging in Ping and Open.
                _eventManager.AddToEventLog(EventSource.DevicePos, EventCode.ErrorInitializingIntegratedComponent);
                return new PaymentOperationResult(false, 1000);
            }
            finally
            {
                Logger.Info("Performing Purchase Finished");
            }
        }

        public PreConfirmInfo GetPreConfirmInfo(PreConfirmRequestParams requestParams)
        {
            try
            {
                // Every failure returns null, and with closePort false a connection opened here
                // stays open.
                return SendCommand(() =>
                {
                    Logger.Info("Performing GetPreConfirmInfo.");
                    return DeviceManager.Device.GetPreConfirmInfo(requestParams);
                }, out _, null, false);
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка. POS терминал не готов принимать платежи.");
                Logger.Error(ex.Message, ex);
                _eventManager.AddToEventLog(EventSource.DevicePos, EventCode.ErrorInitializingIntegratedComponent);
                return null;
            }
            finally
            {
                Logger.Info("Performing GetPreConfirmInfo Finished");
            }
        }

        public PaymentOperationResult Confirm(PaymentInfo paymentInfo)
        {
            try
            {
                // closePort keeps its default here, so a connection this call opened is closed
                // after confirming.
                return SendCommand(() =>
                {
                    Logger.Info("Performing Confirm..");
                    return DeviceManager.Device.Confirm(paymentInfo);
                }, out _, new PaymentOperationResult(false, 999));
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка. POS терминал не готов принимать платежи.");
                Logger.Error(ex.Message, ex);
                _eventManager.AddToEventLog(EventSource.DevicePos, EventCode.ErrorInitializingIntegratedComponent);
                return new PaymentOperationResult(false, 1000);
            }
            finally
            {
                Logger.Info("Performing Confirm Finished");
            }
        }

        public void Dispose()
        {
            DeviceManager.Close();
        }

        /// <summary>
        /// Инициализация провайдера будет вызвана при запуске приложения
        /// </summary>
        public bool Initialize()
        {
            try
            {
                try
                {
                    // A search runs only when the stored OnNeedSearchPos flag is true and a plain
                    // Open fails.
                    if (StorageManager.Storage.AfterStart.Value<bool>("OnNeedSearchPos") == true && !Open())
                    {
                        Logger.Info($"POS Починаємо пошук по ознаці OnNeedSearchPos (спроба після старту)...");
                        // A separately resolved search manager does the search and is disposed
                        // afterwards.
                        using (var manager = DependencyManager.Resolve<IDeviceSearchManager<IPosTerminal>>())
                        {
                            var state = manager.Search();
                            Logger.Info($"POS {(state ? String.Empty : "НЕ ")}знайдено.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
                finally
                {
                    // Removing the flag in finally makes the search a one-time attempt, even if
                    // Open or the search throws.
                    StorageManager.Storage.AfterStart.RemoveValue("OnNeedSearchPos");
                    StorageManager.Save();
                }

            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

            // Set to true whatever happened above, so Initialize always reports success.
            return IsInitialized = true;
        }

        /// <summary>
        /// Деинициализация провайдера будет выполнена перед выходом из программы
        /// </summary>
        public void Uninitialize()
        {
            IsInitialized = false;
        }

        /// <summary>
        /// Re-raises the device's event with this manager as the sender.
        /// </summary>
        private void PosTerminalOnPaymentStateChanged(object sender, PaymentStateEventArgs e)
        {
            PaymentStateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Looks up the terminal's kiosk device record by serial. The record is refreshed when it
        /// has no interaction time, is marked removed, or was last touched 15 or more minutes ago
        /// in UTC; for example, a last interaction at 10:00 is left alone at 10:14 and updated at
        /// 10:15. With no matching record nothing is written.
        /// </summary>
        private void CheckSerial()
        {
            var needSerial = false;
            // needSerial remembers that the serial was just read, so it is not read a second time
            // below.
            if (string.IsNullOrEmpty(LastSerial))
            {
                GetSerial();
                needSerial = true;
            }
            var item = _dBKioskDeviceManager.GetKioskDevicesBySerial((int)DeviceType.Pos, LastSerial);
            if (item != null)
            {
                if (!item.LastInteractionTime.HasValue
                    || item.TimeRemoved != null
                    || (item.LastInteractionTime != null && item.LastInteractionTime.Value.AddMinutes(15) <= DateTime.UtcNow))
                {
                    // Re-reads the serial so that LastSerial is fresh for the update below.
                    if (!needSerial)
                        GetSerial();

                    // A removed record is added back and then looked up again by its stored
                    // serial, and the update uses whatever that lookup returns; if it finds
                    // nothing, no update is made.
                    if (item.TimeRemoved != null)
                    {
                        _dBKioskDeviceManager.AddToKioskDevices((DeviceType)item.DeviceTypeID, item.DeviceModel, item.DeviceSerial, item.DeviceDescription,false);
                        item = _dBKioskDeviceManager.GetKioskDevicesBySerial((int)DeviceType.Pos, item.DeviceSerial);
                    }

                    if (item != null)
                        _dBKioskDeviceManager.UpdateLastInteractionTime(item.KioskDeviceID, LastSerial);
                }
            }
        }
    }
}
