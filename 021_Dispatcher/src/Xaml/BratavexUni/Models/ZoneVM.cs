using Dispatcher.Controls;
using Garvifen.BusinessObjects.Tickets.Entertainments;

namespace Dispatcher.Xaml.BratavexUni.Models
{
    /// <summary>
    /// A zone of a simple hall with the number of tickets the client wants in it.
    /// </summary>
    public class ZoneVM : PageVM
    {
        private int ticketCount;

        public ZoneVM(Zone zone)
        {
            Zone = zone;
        }

        public Zone Zone { get; }

        public int TicketCount
        {
            get { return ticketCount; }
            set
            {
                ticketCount = value;
                NotifyPropertyChanged();
            }
        }
    }
}
