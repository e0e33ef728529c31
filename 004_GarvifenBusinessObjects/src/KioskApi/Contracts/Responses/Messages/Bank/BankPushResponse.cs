namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Bank
{
    /// <summary>
    /// Возвращем пустой ответ
    /// </summary>
    public class BankPushResponse : Base.BasePushResponse
    {
    }
}
