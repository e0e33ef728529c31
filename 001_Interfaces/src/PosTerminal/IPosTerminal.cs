using Interfaces.Device;
using Interfaces.PosTerminal.Events;
using Interfaces.PosTerminal.Models;
using Garvifen.BusinessObjects;
using System;

namespace Interfaces.PosTerminal
{
    /// <summary>
    /// Device-level terminal driver beneath the payment manager. Sums are in kopecks, so 150.50
    /// rubles is 15050. Merchant ids are bytes.
    /// </summary>
    public interface IPosTerminal : IDevice, IDisposable
    {
        /// <summary>
        /// Проводит операцию оплаты.
        /// </summary>
        /// <param name="sum">Сумма [в копейках]</param>
        /// <param name="commissionSum">Комиссия [в копейках]</param>
        /// <param name="preConfirmValidationEnabled">Коллбэк для проведения пользовательской валидации</param>
        PaymentOperationResult Purchase(decimal sum, decimal commissionSum, byte merchantId, Func<PreConfirmInfo, bool> preConfirmValidationEnabled = null);
       
        /// <summary>
        /// Takes the timeout explicitly; its unit is not fixed by this contract.
        /// </summary>
        bool CheckConnection(int timeout);
        void Abort();

        /// <summary>
        /// Событие меняющее состояние операции
        /// </summary>
        event EventHandler<PaymentStateEventArgs> PaymentStateChanged;

        /// <summary>
        /// Выполнить закрытие операционного дня на терминале
        /// </summary>
        /// <returns>TRUE - операция закрытия операционного дня успешно выполнена</returns>
        bool Settlement(byte? merchantId);

        /// <summary>
        /// Обновить встроеннное ПО терминала
        /// </summary>
        /// <returns>TRUE - ПО обновлено</returns>
        bool UpdateFirmware();

        PreConfirmInfo GetPreConfirmInfo(PreConfirmRequestParams requestParams);

        /// <summary>
        /// Завершает проведенную операцию.
        /// </summary>
        /// <param name="paymentInfo">Данные проведенного платежа/процесса. Null означает не совершение операции какой-либо стороной</param>
        PaymentOperationResult Confirm(PaymentInfo paymentInfo);

        bool IsBusy { get; }

        /// <summary>
        /// Устанавливает режим что данный терминал принимает платеж. (Что терминал вообще подключен)
        /// </summary>
        void SetPaymentOperation();

        /// <summary>
        /// Снимает режим того что данный терминал принимает платеж. (Что терминал вообще подключен)
        /// </summary>
        void UnsetPaymentOperation();

        /// <summary>
        /// Two ways to open: by serial port number, which a byte limits to 0–255, or by IP address
        /// and port, both given as strings.
        /// </summary>
        bool Open(byte comPort, bool needPing = false);

        bool Open(string ipAddress, string port, bool needPing = false);

        bool Ping();

        DeviceType DeviceType { get; }

        /// <summary>
        /// When false, GetPreConfirmInfo and the Purchase callback should not be relied on.
        /// </summary>
        bool IsPreConfirmationSupported { get; }

        string LibVersion { get; }
    }
}
