/*
 * Input page for insurance dates and a payer name: tapping a date field opens the date picker with
 * two date ranges computed from the other field, and the payer name field opens the text keyboard.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Input;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Inputs;
using Dispatcher.Helpers;
using Microsoft.Windows.Controls;
using Garvifen.BusinessObjects.Exceptions;


namespace Dispatcher.Xaml.Insurance
{
    /// <summary>
    /// Interaction logic for InsuranceEnter.xaml
    /// </summary>
    public partial class InsuranceEnter : Page
    {
        public InsuranceEnter()
        {
            this.InitializeComponent();
            RequisitesValidator.CloseKioskLock(null);
        }

        private void DateFromPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.ShowAnimDatePicker(sender as Interfaces.UI.Interfaces.ITextInput);
        }

        /// <summary>
        /// Both ranges go to ShowDatePicker. For DateFrom, with today T and an empty DateTo, they
        /// are MinValue..T-1 and T+39 onward. For DateTo with DateFrom F, they are MinValue..F-1
        /// and F+39 onward. With an empty DateFrom, they are MinValue..T and T+40 onward.
        /// </summary>
        private void ShowAnimDatePicker(Interfaces.UI.Interfaces.ITextInput sender)
        {
            var ranges = new List<CalendarDateRange>();

            CalendarDateRange beforeApril, aftetJuly;
            if (sender == this.DateFrom)
            {
                beforeApril = new CalendarDateRange(DateTime.MinValue, DateTime.Today.AddDays(-1));
                // A filled DateTo replaces the 40-day bound, and its own date becomes the start of
                // the second range.
                aftetJuly = !String.IsNullOrEmpty(this.DateTo.Text) ? new CalendarDateRange(DateTime.Parse(this.DateTo.Text), DateTime.MaxValue) : new CalendarDateRange(beforeApril.End.AddDays(40), DateTime.MaxValue);
            }
            else
            {
                beforeApril = !String.IsNullOrEmpty(this.DateFrom.Text) ? new CalendarDateRange(DateTime.MinValue, DateTime.Parse(this.DateFrom.Text).AddDays(-1)) : new CalendarDateRange(DateTime.MinValue, DateTime.Today);
                aftetJuly = new CalendarDateRange(beforeApril.End.AddDays(40), DateTime.MaxValue);
            }
            ranges.Add(beforeApril);
            ranges.Add(aftetJuly);
            UIDispatcher.ShowDatePicker(sender, new System.Collections.ObjectModel.ReadOnlyCollection<CalendarDateRange>(ranges));
        }

        private void PayerNameMouseUp(object sender, MouseButtonEventArgs e)
        {
            UIDispatcher.ShowTextKeyboard(sender as Interfaces.UI.Interfaces.ITextInput, false);
        }
    }
}
