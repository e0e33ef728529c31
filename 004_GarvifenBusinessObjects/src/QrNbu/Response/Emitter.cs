namespace Garvifen.BusinessObjects.QrNbu.Response
{
    /// <summary>
    /// A bank (QR emitter) offered for the NBU QR payment.
    /// </summary>
    public class Emitter
    {
        public string Name { get; set; }

        public string DeeplinkUrl { get; set; }

        /// <summary>Id of the bank's logo among the dispatcher's multimedia; 0 when it is not loaded yet.</summary>
        public int DispatcherMultimediaId { get; set; }
    }
}
