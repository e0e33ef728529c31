namespace Garvifen.BusinessObjects.User
{
    /// <summary>
    /// Service-card data exchanged with the server (IServiceCardService); the kiosk passes it on
    /// as it is.
    /// </summary>
    public class ServiceCardListResponse
    {
    }
}
