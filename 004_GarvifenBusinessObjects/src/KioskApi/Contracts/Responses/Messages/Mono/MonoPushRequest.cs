namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Mono
{
    /// <summary>
    /// Инициализация процесса мониторинга счетов.
    /// </summary>
    public class MonoPushRequest : Base.BasePushRequest
    {
    }
}
