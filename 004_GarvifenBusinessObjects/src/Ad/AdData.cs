namespace Garvifen.BusinessObjects.Ad
{
    /// <summary>
    /// One placement of an advertisement with its image (AdData row).
    /// </summary>
    public class AdData
    {
        public int AdDataId { get; set; }

        public int AdId { get; set; }

        public AdPlace AdPlace { get; set; }

        public AdActionType AdActionType { get; set; }

        public string AdActionParams { get; set; }

        public int AdTime { get; set; }

        public TerminalMultimedia Image { get; set; }
    }
}
