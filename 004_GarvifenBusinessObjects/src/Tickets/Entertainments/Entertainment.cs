using System;

namespace Garvifen.BusinessObjects.Tickets.Entertainments
{
    /// <summary>
    /// One session of a show, for which tickets are sold.
    /// </summary>
    public class Entertainment
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>The session's start as it is shown to the client.</summary>
        public string StartDateDesc { get; set; }

        /// <summary>Tickets are sold until this moment.</summary>
        public DateTime SellValidTill { get; set; }
    }
}
