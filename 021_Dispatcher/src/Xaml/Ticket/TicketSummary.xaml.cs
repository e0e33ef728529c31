using Dispatcher.Controls;
using Dispatcher.Xaml.Generic.Data;

// The folder is Ticket, as the page name "Ticket/TicketSummary" (UIDispatcher.FinalTicketPage)
// gives; the namespace is Tickets, because a namespace Dispatcher.Xaml.Ticket would hide the
// Ticket class from the pages under Dispatcher.Xaml.
namespace Dispatcher.Xaml.Tickets
{
    /// <summary>
    /// The final page of a payment that issued tickets: shows them one at a time.
    /// </summary>
    public partial class TicketSummary : ParameterizedPage<PrintTicketsModel>
    {
        public TicketSummary()
        {
            InitializeComponent();
            DataContext = this;
        }
    }
}
