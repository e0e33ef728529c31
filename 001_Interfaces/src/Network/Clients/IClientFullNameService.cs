using System;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.NonCashPayments;

namespace Interfaces.Network.Clients
{
    /// <summary>
    /// Both calls return OutValidateArgs; the Zip variant takes the request as a compressed byte
    /// array. Disposable, so release it after use.
    /// </summary>
    public interface IClientFullNameService : IDisposable
    {
        // Получение и проверка полного имени клиента
        OutValidateArgs ConfirmClientFullNameRequest(InValidateArgs inRequestArgs);

        /// <summary>
        /// Получение и проверка полного имени клиента с поддержкой сжатия
        /// </summary>
        OutValidateArgs ConfirmClientFullNameRequestZip(byte[] inRequestArgs);
    }
}
