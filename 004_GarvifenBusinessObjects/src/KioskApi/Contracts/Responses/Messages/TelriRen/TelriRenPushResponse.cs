namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.TelriRen
{
    /// <summary>
    /// Возвращем пустой ответ
    /// </summary>
    public class TelriRenPushResponse : Base.BasePushResponse
    {
    }
}
