namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.TelriRen
{
    /// <summary>
    /// Инициализация процесса мониторинга счетов.
    /// </summary>
    public class TelriRenPushRequest: Base.BasePushRequest
    {
    }
}
