namespace Garvifen.BusinessObjects.KioskApi
{
    /// <summary>
    /// Код результата Kiosk API (ResponseCode ответа сервера).
    /// </summary>
    public enum ApiStatusCode
    {
        OK = 0,
        NotFound = 404,
        GENERAL_INVALID_PARAMETERS_VALUE = 1001,
        VERIFICATION_NOT_SUCCESSFUL = 2001
    }
}
