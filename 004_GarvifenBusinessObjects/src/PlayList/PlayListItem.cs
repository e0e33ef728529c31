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

        /// <summary>
        /// The same PLAYLIST row, so an item read again from the database matches the one read
        /// before.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is PlayListItem other && other.PlayListId == PlayListId;
        }

        public override int GetHashCode()
        {
            return PlayListId;
        }
    }
}
