/*
 * Prices a parking stay as an hourly rate times the hour count chosen on the page, and hands that
 * amount to the current client service as a fixed cash sum. On load the rate is read from the
 * service parameters. Each change of the hour counter re-raises Sum and IsSumComplete so bound
 * controls update. Next stores the start date, start time and hour count in Variables, writes the
 * rounded sum again and starts requisites validation.
 */
using Dispatcher.Controls.Inputs;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using System;
using System.Collections.Generic;
using System.Windows;
using Utilities.ExtensionHelpers;
using Page = Dispatcher.Controls.Page;

namespace Dispatcher.Xaml.Parking
{
    /// <summary>
    ///   Логика взаимодействия для ParkingEnter.xaml
    /// </summary>
    public partial class ParkingEnter : Page
    {
        #region Поля

        /// <summary>
        /// Стоимость одного часа
        /// </summary>
        private decimal oneHourCost;

        #endregion

        public ParkingEnter()
        {
            InitializeComponent();
        }

        #region Обработчики событий

        private void ParkingEnterPage_Loaded(object sender, RoutedEventArgs e)
        {
            // A missing or non-numeric OneHourCost leaves oneHourCost at zero, so Sum stays 0 and
            // IsSumComplete stays false for any hour count.
            decimal? cost = ServiceParametersProvider.GetValue<string>("OneHourCost").ToNullableDecimal();
            if (cost.HasValue)
            {
                oneHourCost = cost.Value;
            }
            else
            {
                Logger.WarnFormat("Не задан параметр \"OneHourCost\" для сервиса {0}", ClientServiceManager.CurrentItem.ServiceId);
            }

            ClientServiceManager.CurrentItem.IsFixedPrice = true;
            // Math.Round to 2 places uses banker's rounding by default, so 12.345 becomes 12.34.
            ClientServiceManager.CurrentItem.UserMoneyCash = Math.Round(Sum, 2);
            
            NotifyPropertyChanged("Sum");
            NotifyPropertyChanged("IsSumComplete");
        }

        #endregion

        #region Свойства

        public decimal Sum
        {
            // Example: a rate of 25.50 and 3 hours gives 76.50; an empty counter counts as 0
            // hours.
            get { return oneHourCost * HourCounter.Count.GetValueOrDefault(); }
        }

        public bool IsSumComplete
        {
            get { return Sum > 0; }
        }

        #endregion

        #region Обработчики событий

        private void CountInputBoxCountChanged(object sender, EventArgs e)
        {
            NotifyPropertyChanged("Sum");
            NotifyPropertyChanged("IsSumComplete");
        }
        
        private void NextClick(object sender, RoutedEventArgs e)
        {
            var now = DateTime.Now;

            Variables["start_date"] = now.ToString("dd.MM.yyyy");
            Variables["start_hour"] = now.ToString("HH:mm");
            Variables["hour_count"] = HourCounter.Count;

            ClientServiceManager.CurrentItem.UserMoneyCash = Math.Round(Sum, 2);


            RequisitesValidator.BeginValidate();
        }

        #endregion
    }
}
