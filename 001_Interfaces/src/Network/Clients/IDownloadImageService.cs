/*
 * Fetches Zalletia image hash info, and image info for a given list of file names.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.Zalletia;

namespace Interfaces.Network.Clients
{
    public interface IDownloadImageService
    {
        List<ZalletiaImageHashInfo> GetZalletiaImagesHashInfo();
        List<ZalletiaImageInfo> GetZalletiaImageInfo(List<string> fileNames);
    }
}
