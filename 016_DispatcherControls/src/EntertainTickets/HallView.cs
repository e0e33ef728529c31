namespace Dispatcher.Controls.EntertainTickets
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using Garvifen.BusinessObjects.Tickets.Entertainments;

    /// <summary>
    /// Seat map of a seated hall: one row of seat buttons per zone, grouped by section. A free seat
    /// is picked or dropped by pressing it; the picked seats are in SelectedSeats. Hall follows
    /// the DataContext's "Hall" unless it is set otherwise.
    /// </summary>
    public class HallView : ContentControl
    {
        public static readonly DependencyProperty HallProperty = DependencyProperty.Register(
            "Hall", typeof(Hall), typeof(HallView), new PropertyMetadata(null, HallChanged));

        public HallView()
        {
            SetBinding(HallProperty, new Binding("Hall"));
        }

        public Hall Hall
        {
            get { return (Hall)GetValue(HallProperty); }
            set { SetValue(HallProperty, value); }
        }

        /// <summary>The seats picked on the map, in the order they were picked.</summary>
        public ObservableCollection<Seat> SelectedSeats { get; } = new ObservableCollection<Seat>();

        private static void HallChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HallView)d).BuildMap();
        }

        /// <summary>A new hall drops the earlier choice and redraws the map.</summary>
        private void BuildMap()
        {
            SelectedSeats.Clear();
            var map = new StackPanel();
            if (Hall?.Sections != null)
            {
                foreach (var section in Hall.Sections)
                {
                    map.Children.Add(new TextBlock { Text = section.Name });
                    if (section.Zones == null)
                    {
                        continue;
                    }

                    foreach (var zone in section.Zones)
                    {
                        if (zone.Seats == null)
                        {
                            continue;
                        }

                        var row = new WrapPanel();
                        foreach (var seat in zone.Seats)
                        {
                            var button = new ToggleButton { Content = seat.Name, DataContext = seat, IsEnabled = !seat.IsOccupied };
                            button.Checked += (sender, args) => SelectedSeats.Add(seat);
                            button.Unchecked += (sender, args) => SelectedSeats.Remove(seat);
                            row.Children.Add(button);
                        }

                        map.Children.Add(row);
                    }
                }
            }

            Content = map;
        }
    }
}
