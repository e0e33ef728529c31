/*
 * Ticket-count page for halls without seats. It builds one ZoneVM for each zone of "current_hall"
 * and, on Next, writes a numbered id and ticket-count pair to UserVariables for each zone with
 * tickets before opening PhoneEnter.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Helpers;
using Dispatcher.Xaml.BratavexUni.Models;
using Garvifen.BusinessObjects.Tickets.Entertainments;
using ZoneVM = Dispatcher.Xaml.BratavexUni.Models.ZoneVM;

namespace Dispatcher.Xaml.BratavexUni
{
    public partial class TicketOrderSimple : Controls.Page
    {
        public TicketOrderSimple()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            DataContext = Controls.VariableCachedData.ModelFor(CreateVM);

            base.OnInitialized(e);
        }

        private TicketOrderSimpleVM CreateVM()
        {
            var hall = Variables.ValueFor<Hall>("current_hall");
            if (hall != null)
            {
                // The zones of all sections are flattened in order. For example, sections with 2
                // and 3 zones give 5 ZoneVMs.
                var allZones = hall.Sections.Select(section => section.Zones);

                var zones = allZones.SelectMany(o => o);
                return new TicketOrderSimpleVM(zones.Select(o => new ZoneVM(o)).ToArray());
            }

            // Without a hall the model is null, and NextClick then returns without writing
            // anything.
            return null;
        }

        private void NextClick(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as TicketOrderSimpleVM;

            int zoneIndex = 0;

            if (vm == null)
            {
                return;
            }

            // Entries from an earlier order are deleted first, so fewer zones leave none behind.
            UserVariables.RemoveWhere(o => o.Name.StartsWith("zone_id_") || o.Name.StartsWith("seats_count_"));

            foreach (var zone in vm.Zones)
            {
                // Zones with zero or negative counts are skipped, so only ordered zones take an
                // index.
                if (zone.TicketCount <= 0)
                {
                    continue;
                }

                UserVariables["zone_id_" + zoneIndex] = zone.Zone.Id;
                UserVariables["seats_count_" + zoneIndex] = zone.TicketCount;
                zoneIndex++;
            }

            // This stores the number of zone entries written. For example, counts 2, 0 and 3 write
            // indices 0 and 1, so this value becomes 2.
            Variables["seats_count"] = zoneIndex;

            UIDispatcher.LoadPage("BratavexUni/PhoneEnter", fromHistory: true);
        }
    }
}
