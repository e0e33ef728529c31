namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Mono
{
    /// <summary>
    /// Возвращем пустой ответ
    /// </summary>
    public class MonoPushResponse : Base.BasePushResponse
    {
    }
}
