using System.Collections.Generic;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Base
{
    /// <summary>
    /// Инициализация процесса мониторинга счетов.
    /// </summary>
    public class BasePushRequest : IBasePollPushRequest
    {
        /// <summary>
        /// Id кассового платежа
        /// </summary>
        public long PayId { get; set; }

       /// <summary>
        /// Список списка Id кассового платежа
        /// </summary>
        public IEnumerable<long> PayIds { get; set; }
    }
}
