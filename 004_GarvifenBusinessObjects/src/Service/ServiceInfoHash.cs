namespace Garvifen.BusinessObjects.Service
{
    /// <summary>
    /// Hash of a service's data on the server; a service whose hash differs from the stored one
    /// is downloaded again.
    /// </summary>
    public class ServiceInfoHash
    {
        public int ServiceId { get; set; }
        public string ServiceHash { get; set; }
    }
}
