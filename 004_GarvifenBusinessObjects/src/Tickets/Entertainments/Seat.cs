namespace Garvifen.BusinessObjects.Tickets.Entertainments
{
    /// <summary>
    /// A seat of a zone.
    /// </summary>
    public class Seat
    {
        public string Id { get; set; }

        /// <summary>The seat as it is shown to the client (row and place).</summary>
        public string Name { get; set; }

        /// <summary>True for a seat that is sold or booked: it cannot be chosen.</summary>
        public bool IsOccupied { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
