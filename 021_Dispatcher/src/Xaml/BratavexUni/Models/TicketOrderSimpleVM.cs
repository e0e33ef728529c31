using Dispatcher.Controls;

namespace Dispatcher.Xaml.BratavexUni.Models
{
    /// <summary>
    /// Model of the ticket count page of a simple hall: its zones, in section order.
    /// </summary>
    public class TicketOrderSimpleVM : PageVM
    {
        public TicketOrderSimpleVM(ZoneVM[] zones)
        {
            Zones = zones;
        }

        public ZoneVM[] Zones { get; }
    }
}
