namespace Garvifen.BusinessObjects.KioskApi.Data
{
    /// <summary>
    /// Данные результата операции с учетной записью клиента.
    /// </summary>
    public interface IAccountManagerResultData
    {
    }
}
