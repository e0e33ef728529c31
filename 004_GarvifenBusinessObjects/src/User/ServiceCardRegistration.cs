namespace Garvifen.BusinessObjects.User
{
    /// <summary>
    /// Service-card data exchanged with the server (IServiceCardService); the kiosk passes it on
    /// as it is.
    /// </summary>
    public class ServiceCardRegistration
    {
        public string RegistrationId { get; set; }

        public string CardHash { get; set; }

        public string PinHash { get; set; }

        public string PinSalt { get; set; }

        public int UserId { get; set; }

        public System.DateTime RegisteredAt { get; set; }

        public bool IsToken { get; set; }
    }
}
