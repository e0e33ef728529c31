/*
 * Holds a birth date as separate nullable year, month and day. Each setter silently ignores values
 * outside its range and raises no notification for them. The date only counts as complete when the
 * three parts form a real calendar date no later than now and no more than 150 years back.
 */
using System;

namespace Dispatcher.Xaml.Generic.Data.Inputs
{
    public class BirthDateInput : BaseInput
    {
        private int? _year;
        private int? _month;
        private int? _day;

        public int? Year
        {
            get { return _year; }
            set
            {
                // A null value fails both lifted comparisons, so assigning null clears the year;
                // 1899 or next year is dropped and the old value kept.
                if (value < 1900)
                    return;
                if (value > DateTime.Now.Year)
                    return;
                _year = value;
                OnPropertyChanged("Year");
            }
        }

        public int? Month
        {
            get { return _month; }
            set
            {
                if (value < 1)
                    return;
                if (value > 12)
                    return;
                _month = value;
                OnPropertyChanged("Month");
            }
        }

        public int? Day
        {
            get { return _day; }
            set
            {
                // The day is only limited to 1..31 here; the month's real length is checked in
                // IsInputComplete.
                if (value < 1)
                    return;
                if (value > 31)
                    return;
                _day = value;
                OnPropertyChanged("Day");
            }
        }

        /// <summary>
        /// Both bounds are recomputed on every read from the current clock.
        /// </summary>
        public DateTime? MaxDate => DateTime.Now;
        public DateTime? MinDate => DateTime.Now.AddYears(-150);

        public override bool IsInputComplete
        {
            get
            {
                if (Year == null)
                    return false;

                if (Month == null)
                    return false;

                if (Day == null)
                    return false;

                // For example, 29 February 2023 fails because DaysInMonth(2023, 2) is 28. This
                // check also keeps the DateTime constructor below from throwing.
                if (Day.Value > DateTime.DaysInMonth(Year.Value, Month.Value))
                    return false;

                // The built date has a midnight time, so today's date is never later than MaxDate.
                var date = new DateTime(Year.Value, Month.Value, Day.Value);

                if (MaxDate != null)
                    if (date > MaxDate.Value)
                        return false;

                if (MinDate != null)
                    if (date < MinDate.Value)
                        return false;

                return true;
            }
        }

        /// <summary>
        /// Presence of all three parts is enough here, even if they form an invalid date.
        /// </summary>
        public override bool HasValue => Year != null && Month != null && Day != null;
    }
}
