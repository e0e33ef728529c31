namespace Garvifen.BusinessObjects.Tickets.Entertainments
{
    /// <summary>
    /// The venue (cinema, theatre) whose shows are sold.
    /// </summary>
    public class Place
    {
        public string Name { get; set; }

        public string Location { get; set; }

        public string Contacts { get; set; }

        public string Comment { get; set; }
    }
}
