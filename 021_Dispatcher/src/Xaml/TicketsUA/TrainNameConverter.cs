/*
 * Value converter that shows a Train as two lines: a translated train label with the train name,
 * then the departure and arrival stations joined by " - ". The label is read once in the
 * constructor and is not loaded in design mode.
 */
using static Dispatcher.Context.ModuleContext;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.Tickets.UZ;
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace Dispatcher.Xaml.TicketsUA
{
    class TrainNameConverter : IValueConverter
    {
        private readonly string trainText;

        public TrainNameConverter()
        {
            if (UIDispatcher.IsInDesignMode)
                return;
            
            trainText = LanguageContext.Translate(1285);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not Train objects give null.
            if (value is Train train)
            {
                var sb = new StringBuilder();
                sb.AppendFormat("{0} {1}\n", trainText, train.Name);
                sb.AppendFormat("{0} - {1}", train.DepartureStation, train.ArrivalStation);

                return sb.ToString();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Only one-way conversion is done; ConvertBack always gives null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
