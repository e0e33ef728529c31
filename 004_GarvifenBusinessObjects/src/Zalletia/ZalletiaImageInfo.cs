namespace Garvifen.BusinessObjects.Zalletia
{
    /// <summary>
    /// Emitter image data from the server (IDownloadImageService); the kiosk passes it on as it is.
    /// </summary>
    public class ZalletiaImageInfo
    {
    }
}
