namespace Garvifen.BusinessObjects.Tickets.Entertainments
{
    /// <summary>
    /// A period (a day, say) with the sessions of a show in it.
    /// </summary>
    public class Period
    {
        public Entertainment[] Entertainments { get; set; }
    }
}
