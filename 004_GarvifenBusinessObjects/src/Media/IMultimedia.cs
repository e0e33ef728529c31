namespace Garvifen.BusinessObjects.Media
{
    /// <summary>
    /// A media file the kiosk keeps in its MULTIMEDIA table.
    /// </summary>
    public interface IMultimedia
    {
        decimal MultimediaId { get; }
        string MultimediaName { get; }
        string MultimediaCatalog { get; }
        string MultimediaMd5 { get; }
        decimal MultimediaTypeId { get; }

        /// <summary>Result code of the last download; 0 when it went well or none was tried.</summary>
        int DownloadResultId { get; set; }

        /// <summary>Error text of the last download.</summary>
        string ErrorMessage { get; set; }

        /// <summary>The last download failed.</summary>
        bool HasError { get; }
    }
}
