namespace Garvifen.BusinessObjects.User
{
    /// <summary>
    /// Service-card data exchanged with the server (IServiceCardService); the kiosk passes it on
    /// as it is.
    /// </summary>
    public class ServiceCardInfo
    {
        public string CardHash { get; set; }

        public string PinHash { get; set; }

        public string PinSalt { get; set; }

        public int UserId { get; set; }

        public System.DateTime RegisteredAt { get; set; }

        /// <summary>
        /// Null while the card waits for approval.
        /// </summary>
        public System.DateTime? ApprovedAt { get; set; }

        public string RegistrationId { get; set; }

        public bool IsToken { get; set; }
    }
}
