using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;

using Interfaces.ClientService;

using Utilities.ExtensionHelpers;

using ToolkitCalendarDateRange = Microsoft.Windows.Controls.CalendarDateRange;
using ToolkitCalendarMode = Microsoft.Windows.Controls.CalendarMode;

namespace Dispatcher.AnimationKeyboards
{
    /// <summary>
    /// Calendar for a date input. Days of the given ranges ("BlackOutDates") cannot be picked, the
    /// calendar opens in the given mode ("CalendarMode") on the input's date, and Next writes the
    /// picked day to the input as dd.MM.yyyy.
    /// </summary>
    public partial class DatePickerKeyboard
    {
        public const string DateFormat = "dd.MM.yyyy";

        public DatePickerKeyboard()
        {
            InitializeComponent();
        }

        protected override void OnShowKeyboard(Dictionary<string, object> parameters, IClientService clientService)
        {
            // The selection is cleared first: a blackout range may not cover a selected day.
            DateCalendar.SelectedDate = null;
            DateCalendar.BlackoutDates.Clear();

            if (parameters.SafeValue("BlackOutDates") is IEnumerable<ToolkitCalendarDateRange> ranges)
            {
                foreach (var range in ranges)
                {
                    DateCalendar.BlackoutDates.Add(new CalendarDateRange(range.Start, range.End));
                }
            }

            var mode = parameters.SafeValue("CalendarMode") as ToolkitCalendarMode? ?? ToolkitCalendarMode.Month;
            DateCalendar.DisplayMode = mode == ToolkitCalendarMode.Decade ? CalendarMode.Decade
                : mode == ToolkitCalendarMode.Year ? CalendarMode.Year
                : CalendarMode.Month;

            // The input's date, if it holds one that can be picked, is selected and shown.
            var text = AttachedControl?.Text;
            if (DateTime.TryParseExact(text, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                || DateTime.TryParse(text, out date))
            {
                DateCalendar.DisplayDate = date;
                if (!DateCalendar.BlackoutDates.Contains(date))
                    DateCalendar.SelectedDate = date;
            }
            else
            {
                DateCalendar.DisplayDate = DateTime.Today;
            }
        }

        protected override bool CanNext()
        {
            return AttachedControl != null && DateCalendar.SelectedDate != null;
        }

        protected override object OnNext()
        {
            AttachedControl.Text = DateCalendar.SelectedDate.Value.ToString(DateFormat, CultureInfo.InvariantCulture);
            return AttachedControl.Text;
        }

        private void DateCalendarSelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
