using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using Garvifen.BusinessObjects.Exceptions;
using Garvifen.BusinessObjects.Media;
using Interfaces.Network.Loader;
using log4net;
using SettingsConfig;
using Utilities;

namespace Repositories.Download
{
    /// <summary>
    /// Downloads the kiosk's media files from the multimedia server (NetworkSettings.MultimediaServerURL,
    /// then the file's catalog and name) into their local paths. MultimediaUpdated tells the UI that
    /// new files are on disk.
    /// </summary>
    public class MultimediaDownloader : IMultimediaDownloadManager
    {
        private static readonly ILog Logger = LogManager.GetLogger("MultimediaDownloader");

        /// <summary>
        /// Raised after a download pass that brought at least one file.
        /// </summary>
        public static event EventHandler MultimediaUpdated;

        /// <summary>DownloadResultId of a file whose content does not have the MD5 the server listed.</summary>
        public const int Md5Mismatch = 1;

        /// <summary>DownloadResultId of a file that no server answer brought or that could not be written.</summary>
        public const int DownloadFailed = 2;

        private SettingsManager _settingsManager;

        private SettingsManager SettingsManager => _settingsManager ?? (_settingsManager = DependencyManager.Resolve<SettingsManager>());

        public int BeginDownload<T>(ICollection<T> multimedias, CancellationToken cancellationToken = default(CancellationToken)) where T : IMultimedia
        {
            int downloaded = 0;
            foreach (var multimedia in multimedias ?? new List<T>())
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (!ValidateMediaFile(multimedia) && Download(multimedia))
                    downloaded++;
            }
            if (downloaded > 0)
                MultimediaUpdated?.Invoke(this, EventArgs.Empty);
            var missing = multimedias?.Where(x => x.DownloadResultId == (int)HttpStatusCode.NotFound || x.DownloadResultId == Md5Mismatch).ToList();
            if (missing?.Count > 0)
                throw new MultimediaNotFoundException("На сервері немає файлів: " + string.Join(", ", missing.Select(x => $"{x.MultimediaId} ({x.ErrorMessage})")));
            return downloaded;
        }

        public bool BeginDownload<T>(T multimedia, CancellationToken cancellationToken = default(CancellationToken)) where T : IMultimedia
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (ValidateMediaFile(multimedia))
                return true;
            if (Download(multimedia) && ValidateMediaFile(multimedia))
            {
                MultimediaUpdated?.Invoke(this, EventArgs.Empty);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The file exists and, where the multimedia has an MD5, its content has that hash.
        /// </summary>
        public bool ValidateMediaFile<T>(T multimedia) where T : IMultimedia
        {
            if (multimedia == null)
                return false;
            var path = LocalPath(multimedia);
            return File.Exists(path) && HasMd5(multimedia, path);
        }

        private static bool HasMd5(IMultimedia multimedia, string path)
        {
            return string.IsNullOrEmpty(multimedia.MultimediaMd5)
                || string.Equals(FileMd5(path), multimedia.MultimediaMd5.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// MD5 of the file in upper-case hex; null when there is no file.
        /// </summary>
        internal static string FileMd5(string path)
        {
            if (!File.Exists(path))
                return null;
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Loads into a temporary file first, so a broken download never replaces a file in use.
        /// Sets the file's DownloadResultId: 0 when it is on disk with its MD5, else the HTTP status
        /// the server answered (404: the server has no such file), Md5Mismatch when the content is
        /// not the one the server listed, DownloadFailed when no answer came or it could not be written.
        /// </summary>
        private bool Download(IMultimedia multimedia)
        {
            var path = LocalPath(multimedia);
            var url = Url(multimedia);
            var temp = path + ".part";
            multimedia.DownloadResultId = 0;
            multimedia.ErrorMessage = null;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var client = new WebClient())
                {
                    client.DownloadFile(url, temp);
                }
                if (!HasMd5(multimedia, temp))
                    throw new InvalidDataException($"MD5 файлу {FileMd5(temp)} замість {multimedia.MultimediaMd5}");
                if (File.Exists(path))
                    File.Delete(path);
                File.Move(temp, path);
                return true;
            }
            catch (Exception e)
            {
                Logger.Error($"Не вдалося завантажити {url}", e);
                multimedia.DownloadResultId = e is InvalidDataException ? Md5Mismatch
                    : (e as WebException)?.Response is HttpWebResponse response ? (int)response.StatusCode : DownloadFailed;
                multimedia.ErrorMessage = e.Message;
                if (File.Exists(temp))
                    File.Delete(temp);
                return false;
            }
        }

        private string Url(IMultimedia multimedia)
        {
            var server = (SettingsManager?.Settings?.NetworkSettings?.MultimediaServerURL ?? string.Empty).TrimEnd('/');
            var catalog = (multimedia.MultimediaCatalog ?? string.Empty).Replace('\\', '/').Trim('/');
            return string.IsNullOrEmpty(catalog)
                ? $"{server}/{multimedia.MultimediaName}"
                : $"{server}/{catalog}/{multimedia.MultimediaName}";
        }

        private static string LocalPath(IMultimedia multimedia)
        {
            return (multimedia as Multimedia ?? new Multimedia
            {
                MultimediaCatalog = multimedia.MultimediaCatalog,
                MultimediaName = multimedia.MultimediaName
            }).LocalPath;
        }
    }
}
