using System;
using Dispatcher.Controls;

namespace Dispatcher.Xaml.TicketsUA
{
    /// <summary>
    /// The train validated for the trip, with the places the validation reply shows (the page's
    /// requisites); Next goes on to the payment of the tickets.
    /// </summary>
    public partial class SeatSelect : Page
    {
        public SeatSelect()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The train list page's cached model holds the train chosen there.
            DataContext = VariableCachedData.ModelFor<TrainSelectVM>();
        }
    }
}
