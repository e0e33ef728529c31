namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.ClientIdentification
{
    using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages;

    using System.Collections.Generic;

    /// <summary>
    /// Запрос формирования кода для идентификации клиента по звонку или SMS
    /// </summary>
    public class PollClientIdentificationBaseRequest : IBasePollPushRequest
    {
        /// <summary>
        /// Id кассового платежа
        /// </summary>
        public long PayId { get; set; }

        /// <summary>
        /// Список списка Id кассового платежа
        /// </summary>
        public IEnumerable<long> PayIds { get; set; }

        /// <summary>
        /// CnsId - код подтверждения идентификации.
        /// </summary>
        public long CnsId { get; set; }
    }
}
