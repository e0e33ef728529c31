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
    }
}
