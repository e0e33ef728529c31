namespace Garvifen.BusinessObjects.Tickets.Entertainments
{
    /// <summary>
    /// A show (film, performance) on the show list of the entertainment service.
    /// </summary>
    public class ShowInfo
    {
        /// <summary>The show's id, sent back as "show_id" to ask for its sessions or details.</summary>
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
