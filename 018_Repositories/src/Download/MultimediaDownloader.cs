using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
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
            if (!File.Exists(path))
                return false;
            if (string.IsNullOrEmpty(multimedia.MultimediaMd5))
                return true;
            return string.Equals(FileMd5(path), multimedia.MultimediaMd5.Trim(), StringComparison.OrdinalIgnoreCase);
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
        /// </summary>
        private bool Download(IMultimedia multimedia)
        {
            var path = LocalPath(multimedia);
            var url = Url(multimedia);
            var temp = path + ".part";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var client = new WebClient())
                {
                    client.DownloadFile(url, temp);
                }
                if (File.Exists(path))
                    File.Delete(path);
                File.Move(temp, path);
                return true;
            }
            catch (Exception e)
            {
                Logger.Error($"Не вдалося завантажити {url}", e);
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
