/*
 * Seat-selection page for seated halls. Its view model, holding the hall and the selected session,
 * is obtained through VariableCachedData.ModelFor with CreateVM as the factory. BackClick
 * invalidates that TicketOrderVM entry after going back. NextClick copies the chosen seats into
 * variables: a summary in Variables, and one section, zone and seat id triple per seat in
 * UserVariables. It then opens PhoneEnter.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.EntertainTickets;
using Dispatcher.Helpers;
using Dispatcher.Xaml.BratavexUni.Models;
using Garvifen.BusinessObjects.Tickets.Entertainments;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.BratavexUni
{
    /// <summary>
    /// Страница выбора мест в зале
    /// </summary>
    public partial class TicketOrder : Controls.Page
    {
        public TicketOrder()
        {
            InitializeComponent();
        }

        private TicketOrderVM vm;

        /// <summary>
        /// Инициализация страницы
        /// </summary>
        /// <param name="e">Информация об событии</param>
        protected override void OnInitialized(EventArgs e)
        {
            // The model is also kept in the vm field, because NextClick reads the session and hall
            // from it.
            DataContext = vm = Controls.VariableCachedData.ModelFor(CreateVM);

            base.OnInitialized(e);
        }

        private TicketOrderVM CreateVM()
        {
            var result = new TicketOrderVM();

            var hall = Variables.ValueFor<Hall>("current_hall");
            result.Hall = hall;

            // The `as` cast leaves Entertainment unset when the variable is missing or holds some
            // other type.
            var entertainment = Variables["selected_entertainment"] as Entertainment;
            if (entertainment != null)
            {
                result.Entertainment = entertainment;
            }

            return result;
        }

        private void NextClick(object sender, RoutedEventArgs e)
        {
            // These prefixes cover the numbered keys that the loop below writes, so their entries
            // are deleted before new ones are written.
            var varsToRemove = new[]
            {
                "section_id",
                "zone_id",
                "seat_id"
            };

            var entertainment = vm.Entertainment;

            Variables["entertainment_name"] = entertainment.Name;
            Variables["entertainment_date"] = entertainment.StartDateDesc;
            Variables["hall_name"] = vm.Hall.Description;
            Variables["seats_count"] = ItemsHost.SelectedSeats.Count;
            // The selected seats are joined with commas, and the count is stored next to that
            // list.
            Variables["selected_seats"] = ItemsHost.SelectedSeats.AggregatedStringWithSeparator(",");

            // The prefix match ignores case, so names such as "Seat_ID_3" are removed as well.
            Variables.RemoveWhere(o => varsToRemove.Any(v => o.Name.StartsWith(v, StringComparison.InvariantCultureIgnoreCase)));

            // The counter goes up once for each selected seat, not once for each section. For
            // example, two seats in one section and one seat in another write the indices 0, 1 and
            // 2.
            int sectionIndex = 0;
            foreach (var section in ItemsHost.Hall.Sections)
            {
                foreach (var zone in section.Zones)
                {
                    // Zones with no seat collection are skipped so that the inner loop does not
                    // enumerate null.
                    if (zone.Seats == null)
                    {
                        continue;
                    }

                    foreach (var seat in zone.Seats)
                    {
                        if (!ItemsHost.SelectedSeats.Contains(seat))
                        {
                            continue;
                        }

                        UserVariables["section_id_" + sectionIndex] = section.Id;
                        UserVariables["zone_id_" + sectionIndex] = zone.Id;
                        UserVariables["seat_id_" + sectionIndex] = seat.Id;
                        sectionIndex++;
                    }
                }
            }

            // The selection is stored on the model, so it is kept with the model the page obtained
            // through ModelFor.
            vm.SelectedSeats = ItemsHost.SelectedSeats;

            UIDispatcher.LoadPage("BratavexUni/PhoneEnter", fromHistory: true);
        }

        /// <summary>
        /// Метод обратного вызова при окончании проверки
        /// </summary>
        /// <param name="parameters">Параметры запроса</param>
        protected override void ValidationComplete(Garvifen.BusinessObjects.Validation.ValidationParam parameters)
        {
            UIDispatcher.LoadPage("BratavexUni/PhoneEnter", fromHistory: true);
        }

        private void BackClick(object sender, RoutedEventArgs e)
        {
            // The page goes back first and then drops the TicketOrderVM entry, so the next visit
            // builds a fresh model through CreateVM.
            UIDispatcher.GoToPreviousPage();
            Controls.VariableCachedData.InvalidateCache<TicketOrderVM>();
        }
    }
}
