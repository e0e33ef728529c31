namespace Garvifen.BusinessObjects.User
{
    /// <summary>
    /// Service-card data exchanged with the server (IServiceCardService); the kiosk passes it on
    /// as it is.
    /// </summary>
    public class ServiceCardListResponse
    {
        /// <summary>
        /// The version of the list the server holds; Cards is null when the kiosk's version is current.
        /// </summary>
        public string Version { get; set; }

        public System.Collections.Generic.List<ServiceCardInfo> Cards { get; set; }
    }
}
