namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages
{
    /// <summary>
    /// Ответ сервера, после которого опрос может быть завершен.
    /// </summary>
    public interface IBaseMessageResponse
    {
        bool NeedEndPoll { get; set; }
    }
}
