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
    }
}
