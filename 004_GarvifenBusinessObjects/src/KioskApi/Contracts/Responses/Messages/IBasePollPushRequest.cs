using System.Collections.Generic;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages
{
    /// <summary>
    /// Запрос опроса push-подтверждения: платеж и все платежи корзины.
    /// </summary>
    public interface IBasePollPushRequest
    {
        long PayId { get; set; }

        IEnumerable<long> PayIds { get; set; }
    }
}
