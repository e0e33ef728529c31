using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Tickets.Entertainments
{
    /// <summary>
    /// A price zone of a section. A simple hall's zones have no seat list.
    /// </summary>
    public class Zone
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public List<Seat> Seats { get; set; }
    }
}
