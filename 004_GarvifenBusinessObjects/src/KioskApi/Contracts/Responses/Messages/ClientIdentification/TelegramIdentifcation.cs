namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.ClientIdentification
{
    using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientIdentification;

    /// <summary>
    /// Запрос формирования кода для идентификации клиента по звонку или SMS
    /// </summary>
    public class TelegramIdentifcationRequest : PollClientIdentificationBaseRequest
    {
    }

    /// <summary>
    /// Ответ опроса платежки о подтверждении идентификации клиента.
    /// </summary>
    public class TelegramIdentifcationResponse : PollClientIdentificationBaseResponse
    {
        /// <summary>
        /// This is the same CodeSender type that UpdateUsedCnsRequest takes, so it can be passed on
        /// when the confirmation is marked used.
        /// </summary>
        public CodeSender CodeSender { get; set; }
    }

}
