using System.Collections.Generic;
using Dispatcher.Controls;
using Garvifen.BusinessObjects.Payments;

namespace Dispatcher.Xaml.Generic.Data
{
    /// <summary>
    /// Parameter of the ticket page (UIDispatcher.FinalTicketPage): the tickets of a payment to
    /// show and print.
    /// </summary>
    public class PrintTicketsModel : IPageParameter
    {
        public long MainPayId { get; set; }

        public bool IsDuplicate { get; set; }

        public List<Ticket> Tickets { get; set; }
    }
}
