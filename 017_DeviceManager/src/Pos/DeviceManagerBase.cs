/*
 * Base for device managers that wraps each device command in a connect-if-needed step. A command
 * runs straight away on an already initialized device; otherwise the search manager opens the
 * device first and, by default, closes it afterwards.
 */
using System;
using Interfaces.Device;
using log4net;

namespace DeviceManager.Pos
{
    public abstract class DeviceManagerBase<TDevice> where TDevice : IDevice
    {
        /// <summary>
        /// Static per closed generic type, so every TDevice gets its own logger named after it.
        /// </summary>
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(TDevice));

        protected readonly IDeviceSearchManager<TDevice> DeviceManager;

        protected DeviceManagerBase(IDeviceSearchManager<TDevice> deviceManager)
        {
            DeviceManager = deviceManager;
        }

        /// <summary>
        /// Попытка открыть тарьминал, 
        /// если открыть терминал не удалось то возвращается параметр errorResult
        /// если терминал был открыт и команда была успешно выполнена то возвращается результат command.Invoke()
        /// если при открытии терминала или выполнении команды возникло исключение то возвращается значение по умолчанию
        /// </summary>
        protected T SendCommand<T>(Func<T> command, out bool sent, T errorResult = default, bool closePort = true)
        {
            sent = false;
            var device = DeviceManager.Device;
            // On this path the command runs outside the try, so its exceptions reach the caller
            // and nothing is closed.
            if (device.IsInitialized)
            {
                sent = true;
                return command.Invoke();
            }

            try
            {
                sent = DeviceManager.Open(false);
                return sent ? command.Invoke() : errorResult;
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
            }
            finally
            {
                // A connection opened here with closePort set to false is left open for later
                // commands.
                if (sent && closePort)
                    DeviceManager.Close();
            }

            // Reached only after a caught exception, so errorResult is ignored: a bool gives false
            // and a reference type gives null.
            return default(T);
        }

        protected void SendCommand(Action command, out bool sent, bool closePort = true)
        {
            sent = false;
            if (DeviceManager.Device.IsInitialized)
            {
                command.Invoke();
                sent = true;
                return;
            }

            try
            {
                // sent reports that the device opened, not that the command succeeded; it stays
                // true if the command then throws.
                sent = DeviceManager.Open(false);
                if (sent)
                    command.Invoke();
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
            }
            finally
            {
                if (sent && closePort)
                    DeviceManager.Close();
            }
        }
    }
}
