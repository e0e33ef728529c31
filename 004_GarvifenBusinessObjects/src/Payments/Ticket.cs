namespace Garvifen.BusinessObjects.Payments
{
    /// <summary>
    /// Билет, выданный по платежу: Id платежа и разметка билета (Content), которую показывает
    /// TicketDisplayer.
    /// </summary>
    public class Ticket
    {
        public long Id { get; set; }

        public string Content { get; set; }
    }
}
