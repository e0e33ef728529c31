/*
 * Value converters for the train list. TrainDescriptionConverter turns a Train into three lines of
 * text built from translated labels: departure, arrival, then travel time split into hours and
 * minutes. SelectedItemConverter returns null from Convert and an empty array from ConvertBack.
 * Labels are read once in the constructor and skipped in design mode, leaving them null there.
 */
using static Dispatcher.Context.ModuleContext;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.Tickets.UZ;
using System;
using System.Text;
using System.Globalization;
using System.Windows.Data;

namespace Dispatcher.Xaml.TicketsUA
{
    class TrainDescriptionConverter : IValueConverter
    {
        private readonly string departureText;
        private readonly string arrivalText;
        private readonly string timeInTravelText;
        private readonly string hourText;
        private readonly string minuteText;

        public TrainDescriptionConverter()
        {
            // In the designer no labels are loaded, so the readonly fields stay null.
            if (UIDispatcher.IsInDesignMode)
                return;

            var languageContext = LanguageContext;
            departureText = languageContext.Translate(1286);
            arrivalText = languageContext.Translate(1287);
            timeInTravelText = languageContext.Translate(1288);
            hourText = languageContext.Translate(1289);
            minuteText = languageContext.Translate(1290);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a Train converts to null.
            if (value is Train train)
            {
                var sb = new StringBuilder();
                sb.AppendFormat("{0} {1} {2}\n", train.DepartureDate, departureText, train.DepartureStation);
                sb.AppendFormat("{0} {1} {2}\n", train.ArrivalDate, arrivalText, train.ArrivalStation);
                // A travel time of 2 h 35 min gives the label, then "2", the hour label, " : ",
                // "35" and the minute label.
                sb.AppendFormat("{0} {1} {2} : {3} {4}", timeInTravelText, train.TravelTimeTS.Hours, hourText, train.TravelTimeTS.Minutes, minuteText);

                return sb.ToString();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Conversion back to a Train is not done; null is always returned.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    class SelectedItemConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[0];
        }
    }
}
