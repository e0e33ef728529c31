namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.MelsaTia
{
    /// <summary>
    /// Возвращем пустой ответ
    /// </summary>
    public class MelsaTiaPushResponse : Base.BasePushResponse
    {
    }
}
