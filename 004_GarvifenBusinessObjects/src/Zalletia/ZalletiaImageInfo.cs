namespace Garvifen.BusinessObjects.Zalletia
{
    /// <summary>
    /// Emitter image data from the server (IDownloadImageService), kept by ZalletiaImageRepository.
    /// </summary>
    public class ZalletiaImageInfo
    {
        public string FileName { get; set; }

        /// <summary>
        /// The image file's content.
        /// </summary>
        public byte[] Content { get; set; }
    }
}
