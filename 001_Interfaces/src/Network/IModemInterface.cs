using SerialPortLib;
using System;
using Garvifen.BusinessObjects.ATCommands;

namespace Interfaces.Network
{
    /// <summary>
    /// Modem flavour of a network interface, reached through a serial port.
    /// </summary>
    public interface IModemInterface : INetworkInterface
    {
        string AttachedPort { get; }

        SerialPortIO WorkingPort { get; }

        /// <summary>
        /// The action receives the modem itself as its argument.
        /// </summary>
        void SafeRunCommand(Action<IModemInterface> action);

        /// <summary>
        /// Reply text comes back through result; the bool reports success.
        /// </summary>
        bool SendCommand(ATCommandData commandData, out string result);

        /// <summary>
        /// Обновляет информацию о сим-карте модема. Данный метод необходимо использовать в случае замены модема или сим-карты.
        /// </summary>
        /// <returns>Признак успешного выполнения команды</returns>
        bool RefreshSimInfo(out string result);
    }
}
