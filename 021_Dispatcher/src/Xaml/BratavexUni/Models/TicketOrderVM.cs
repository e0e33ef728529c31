using System.Collections.Generic;
using Dispatcher.Controls;
using Garvifen.BusinessObjects.Tickets.Entertainments;

namespace Dispatcher.Xaml.BratavexUni.Models
{
    /// <summary>
    /// Model of the seat choice page: the hall and session chosen before, and the seats picked.
    /// </summary>
    public class TicketOrderVM : PageVM
    {
        private Hall hall;

        public Hall Hall
        {
            get { return hall; }
            set
            {
                hall = value;
                NotifyPropertyChanged();
            }
        }

        public Entertainment Entertainment { get; set; }

        /// <summary>The seats picked when Next was pressed.</summary>
        public IList<Seat> SelectedSeats { get; set; }
    }
}
