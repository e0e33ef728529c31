using System;
using Interfaces.PosTerminal.Events;
using Interfaces.PosTerminal.Models;

namespace Interfaces.PosTerminal
{
    /// <summary>
    /// Amounts are in kopecks, so 150.50 rubles is passed as 15050. merchantId is a byte, which
    /// limits it to 0–255. Disposable and initializable.
    /// </summary>
    public interface IPosPaymentManager : IInitializable, IDisposable
    {
        bool IsBusy { get; }
        string LastSerial { get; }
        bool IsPreConfirmationSupported { get; }
        string LibVersion { get; }

        bool Ping();
        bool Activate();
        bool Deactivate();
        void Abort();

        /// <summary>
        /// Проводит операцию оплаты.
        /// </summary>
        /// <param name="sum">Сумма [в копейках]</param>
        /// <param name="commissionSum">Комиссия [в копейках]</param>
        /// <param name="merchantId">ИД мерчанта</param>
        /// <param name="preConfirmValidation">Коллбэк для проведения пользовательской валидации</param>
        PaymentOperationResult Purchase(decimal sum, decimal commissionSum, byte merchantId, Func<PreConfirmInfo, bool> preConfirmValidation = null);

        /// <summary>
        /// Подтверждает успешность проведенной операции
        /// </summary>
        /// <param name="paymentInfo">Информация о платеже</param>
        PaymentOperationResult Confirm(PaymentInfo paymentInfo);

        /// <summary>
        /// Событие меняющее состояние операции
        /// </summary>
        event EventHandler<PaymentStateEventArgs> PaymentStateChanged;
        /// <summary>
        /// Takes no timeout, unlike the device-level CheckConnection(int).
        /// </summary>
        bool CheckConnection();
        bool UpdateFirmware();
        /// <summary>
        /// Both flags default to false: not opened for payment and no ping.
        /// </summary>
        bool Open(bool isOpenForPayment = false, bool needPing = false);
        string GetModel();
        string GetSerial();
        /// <summary>
        /// Used with the preConfirmValidation callback of Purchase; check
        /// IsPreConfirmationSupported before relying on it.
        /// </summary>
        PreConfirmInfo GetPreConfirmInfo(PreConfirmRequestParams requestParams);
    }
}
