using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using Garvifen.BusinessObjects.Media;
using Interfaces.Modules;
using Interfaces.Repository;
using Repositories.Download;
using Utilities;

namespace Repositories.Image
{
    /// <summary>
    /// The emitter images kept in the Zalletia folder of the program. UpdateCache brings the folder
    /// in line with the server's list (new and changed files loaded, files no longer listed
    /// deleted); GetBitmaps reads the folder.
    /// </summary>
    public class ZalletiaImageRepository : Repository, IZalletiaImageRepository
    {
        /// <summary>
        /// Guards _bitmaps only; the file work in UpdateCache runs outside the lock.
        /// </summary>
        private readonly object _locker = new object();
        private List<BitmapImage> _bitmaps;

        public string Folder { get; set; } = Path.Combine(Multimedia.SystemDirectory, "Dispatcher", "Zalletia");

        public List<BitmapImage> GetBitmaps()
        {
            lock (_locker)
            {
                // Built once from the folder, sorted by path, with unreadable files skipped. It
                // stays cached until UpdateCache drops it.
                if (_bitmaps == null)
                {
                    _bitmaps = Directory.Exists(Folder)
                        ? Directory.GetFiles(Folder).OrderBy(f => f).Select(Load).Where(b => b != null).ToList()
                        : new List<BitmapImage>();
                }
                // A copy, so callers can change their list without touching the cache.
                return _bitmaps.ToList();
            }
        }

        /// <summary>
        /// A server that cannot be reached leaves the folder as it is.
        /// </summary>
        public void UpdateCache()
        {
            try
            {
                var service = DependencyManager.Resolve<IConnectionManager>()?.ImageService;
                if (service == null)
                    return;
                // A null list is treated as empty, and then every file in the folder is deleted
                // below.
                var list = service.GetZalletiaImagesHashInfo() ?? new List<Garvifen.BusinessObjects.Zalletia.ZalletiaImageHashInfo>();
                Directory.CreateDirectory(Folder);

                // Matched by file name only, compared ordinally, so names differing in case count
                // as different files.
                foreach (var file in Directory.GetFiles(Folder).Where(f => list.All(i => i.FileName != Path.GetFileName(f))))
                    File.Delete(file);

                // Requested again when the local file's MD5 differs from the listed hash, compared
                // in upper case. Entries without a name are ignored.
                var needed = list.Where(i => !string.IsNullOrEmpty(i.FileName) && MultimediaDownloader.FileMd5(Path.Combine(Folder, i.FileName)) != i.Hash?.ToUpperInvariant())
                    .Select(i => i.FileName).ToList();
                if (needed.Any())
                {
                    foreach (var image in service.GetZalletiaImageInfo(needed) ?? new List<Garvifen.BusinessObjects.Zalletia.ZalletiaImageInfo>())
                    {
                        if (!string.IsNullOrEmpty(image.FileName) && image.Content != null)
                            File.WriteAllBytes(Path.Combine(Folder, Path.GetFileName(image.FileName)), image.Content);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("ZalletiaImageRepository UpdateCache Error", e);
            }
            finally
            {
                // Runs after a failure too, so the next GetBitmaps rereads whatever the folder
                // holds.
                lock (_locker)
                {
                    _bitmaps = null;
                }
            }
        }

        private BitmapImage Load(string path)
        {
            try
            {
                return CachedImageRepository.LoadFrozen(new Uri(path));
            }
            catch (Exception e)
            {
                Logger.Error($"Не вдалося прочитати {path}", e);
                return null;
            }
        }
    }
}
