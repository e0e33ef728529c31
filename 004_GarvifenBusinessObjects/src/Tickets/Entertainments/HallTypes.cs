namespace Garvifen.BusinessObjects.Tickets.Entertainments
{
    /// <summary>
    /// How a hall sells its tickets.
    /// </summary>
    public enum HallTypes
    {
        /// <summary>A number of tickets per zone, no seat choice.</summary>
        Simple = 0,

        /// <summary>Seats chosen on the hall's map.</summary>
        Seated = 1
    }
}
