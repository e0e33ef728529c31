using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Tickets.Entertainments
{
    /// <summary>
    /// A section of a hall (stalls, balcony).
    /// </summary>
    public class Section
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public List<Zone> Zones { get; set; }
    }
}
