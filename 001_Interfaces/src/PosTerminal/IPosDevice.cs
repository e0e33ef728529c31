using System;
using Interfaces.Device;
using Interfaces.PosTerminal.Events;
using Interfaces.PosTerminal.Models;

namespace Interfaces.PosTerminal
{
    /// <summary>
    /// The driver of one POS terminal model (its vendor library) that IPosTerminal works
    /// through. Sums are in kopecks.
    /// </summary>
    public interface IPosDevice
    {
        event EventHandler<PaymentStateEventArgs> PaymentStateChanged;

        DeviceType DeviceType { get; }

        bool IsInitialized { get; }

        /// <summary>
        /// The vendor library was created (see TryCreateLib).
        /// </summary>
        bool LibCreated { get; }

        string LibVersion { get; }

        bool IsPreConfirmationSupported { get; }

        void TryCreateLib(bool enableLogs);

        bool Open(byte comPortNumber, int waitOperationTimeoutSeconds);

        bool Open(string ipAddress, string port, int waitOperationTimeoutSeconds);

        bool OpenPing();

        bool Ping();

        bool CheckConnection(int timeout);

        bool Close();

        string GetModel();

        string GetSerial();

        bool Purchase(decimal sum, decimal commissionSum, byte merchantId);

        PreConfirmInfo GetPreConfirmInfo(PreConfirmRequestParams requestParams);

        bool PreConfirmValidate(Func<PreConfirmValidateResult> validate);

        bool Confirm();

        PaymentInfo CollectPaymentInfo(PaymentInfo cardInfo);

        void Abort();

        bool Settlement(byte? merchantId);

        bool UpdateFirmware();
    }
}
