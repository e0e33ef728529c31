using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update;

namespace Interfaces.ClientService
{
    /// <summary>
    /// Представляет провайдер типов методов платежа
    /// </summary>
    public interface IPaymentMethodTypeProvider
    {
        /// <summary>
        /// Метод получения типа метода платежа для соответствующего метода по его Id 
        /// </summary>
        /// <returns></returns>
        PaymentMethodType GetPaymentMethodType(int payMethodId);
    }
}
