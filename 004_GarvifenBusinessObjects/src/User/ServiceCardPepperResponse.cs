namespace Garvifen.BusinessObjects.User
{
    /// <summary>
    /// The salt the kiosk mixes into a service card's number before hashing it.
    /// </summary>
    public class ServiceCardPepperResponse
    {
        public string Pepper { get; set; }
    }
}
