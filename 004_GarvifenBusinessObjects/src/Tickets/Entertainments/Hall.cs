using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Tickets.Entertainments
{
    /// <summary>
    /// The hall of a session: its sections, their zones and seats.
    /// </summary>
    public class Hall
    {
        public HallTypes HallType { get; set; }

        public string Description { get; set; }

        public List<Section> Sections { get; set; }
    }
}
