namespace Garvifen.BusinessObjects.PlayList
{
    /// <summary>
    /// A file of the advertising playlist (PLAYLIST row).
    /// </summary>
    public class PlayListItem
    {
        public int PlayListId { get; set; }

        public string FileName { get; set; }

        public int? ImageDisplayDuration { get; set; }

        public int? SortOrder { get; set; }
    }
}
