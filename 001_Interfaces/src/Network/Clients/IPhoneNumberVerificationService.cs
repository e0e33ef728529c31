using System;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientIdentification;

namespace Interfaces.Network.Clients
{
    /// <summary>
    /// Disposable; release it once verification and the CNS report are done.
    /// </summary>
    public interface IPhoneNumberVerificationService : IDisposable
    {
        // Получение и проверка номера телефона (при проведении платежа)
        OutValidateArgs PhoneNumberVerificationRequest(InValidateArgs inRequestArgs);
        /// <summary>
        /// Same check as above, with the request passed as a compressed byte array.
        /// </summary>
        OutValidateArgs PhoneNumberVerificationRequestZip(byte[] inRequestArgs);
        // Передача на сервер информации об использовании CNS ключа
        UpdateUsedCnsReponse UpdateUsedCns(UpdateUsedCnsRequest request);
    }
}
