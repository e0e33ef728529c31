using System;
using System.IO;
using System.Security.Cryptography;
using Garvifen.BusinessObjects.Media;

namespace Garvifen.BusinessObjects.Ad
{
    /// <summary>
    /// An advertisement image as the ad server describes it (decimal ids).
    /// </summary>
    public class TerminalMultimedia : IMultimedia
    {
        public decimal MultimediaId { get; set; }

        public decimal MultimediaTypeId { get; set; }

        public string MultimediaCatalog { get; set; }

        public string MultimediaMd5 { get; set; }

        public string MultimediaName { get; set; }

        /// <summary>
        /// Where the downloaded image lies on the terminal: the same place as any other multimedia
        /// file of its catalog.
        /// </summary>
        public string LocalPath => new Multimedia { MultimediaCatalog = MultimediaCatalog, MultimediaName = MultimediaName }.LocalPath;

        public int DownloadResultId { get; set; }

        public string ErrorMessage { get; set; }

        public bool HasError => DownloadResultId != 0;

        /// <summary>The file is on the terminal and its MD5 matches MultimediaMd5.</summary>
        public bool IsMd5Valid
        {
            get
            {
                if (string.IsNullOrEmpty(MultimediaMd5) || !File.Exists(LocalPath))
                    return false;
                using (var md5 = MD5.Create())
                using (var stream = File.OpenRead(LocalPath))
                    return string.Equals(BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty), MultimediaMd5, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
