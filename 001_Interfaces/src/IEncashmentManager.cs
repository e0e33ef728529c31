using System;
using System.Windows.Media.Imaging;

namespace Interfaces
{
    /// <summary>
    /// Collection (encashment) of the cassette: performing it, locally or by a remote command,
    /// and the collection check printed, shown or mailed.
    /// </summary>
    public interface IEncashmentManager
    {
        EncashResult PerformRemoteEncash(int userId, bool isPartialEncashment = false);

        EncashResult PerformEncash(int userId, string userName, string userLogin, bool encashWithoutCassette, bool printEncashmentCheck = true, bool isPartialEncashment = false, Action preparePrintRecript = null);

        string GetEncashCheckForEmail(long cassetteId, int userId, string userName, string userLogin);

        BitmapImage GetEncashCheckImage(long cassetteId, int userId, string userName, string userLogin, int imageWidth, int imageHeight);

        bool PrintEncashCheck(int userId, string userName, string userLogin);

        bool PrintEncashCheck(int userId, string userName, string userLogin, long cassetteId);
    }
}
