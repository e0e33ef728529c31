namespace Garvifen.BusinessObjects.User
{
    public class ServiceCardLookupRequest
    {
        /// <summary>
        /// Only the hash is carried; this request has no card number field.
        /// </summary>
        public string CardHash { get; set; }
    }
}
