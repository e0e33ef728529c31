namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Bank
{
    /// <summary>
    /// Инициализация процесса мониторинга счетов.
    /// </summary>
    public class BankPushRequest: Base.BasePushRequest
    {
        /// <summary>
        /// This is the only bank request with extra data. The others carry just the base pay ids.
        /// </summary>
        public string Bank { get; set; }
    }
}
