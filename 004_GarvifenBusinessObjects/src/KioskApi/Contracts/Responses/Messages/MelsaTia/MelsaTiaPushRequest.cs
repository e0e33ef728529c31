namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.MelsaTia
{
    /// <summary>
    /// Инициализация процесса мониторинга счетов.
    /// </summary>
    public class MelsaTiaPushRequest: Base.BasePushRequest
    {
    }
}
