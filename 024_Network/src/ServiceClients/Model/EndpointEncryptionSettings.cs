namespace Network.ServiceClients.Model
{
    /// <summary>
    /// Request and response encryption are separate switches; either may be on alone.
    /// </summary>
    public class EndpointEncryptionSettings
    {
        public bool EncryptRequest { get; set; }
        public bool EncryptResponse { get; set; }
    }
}
