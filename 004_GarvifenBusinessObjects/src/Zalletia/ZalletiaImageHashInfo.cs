namespace Garvifen.BusinessObjects.Zalletia
{
    /// <summary>
    /// Emitter image data from the server (IDownloadImageService), kept by ZalletiaImageRepository.
    /// </summary>
    public class ZalletiaImageHashInfo
    {
        /// <summary>
        /// Name of the emitter image file.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// MD5 of the file, in hex.
        /// </summary>
        public string Hash { get; set; }
    }
}
