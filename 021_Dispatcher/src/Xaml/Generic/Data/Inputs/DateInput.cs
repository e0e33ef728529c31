/*
 * Keeps a date as text in dd.MM.yyyy, parsing it on demand, with optional inclusive bounds
 * deciding completeness. Setting Date announces IsInputComplete, so the view re-evaluates it after
 * each edit.
 */
using System;
using System.Globalization;

namespace Dispatcher.Xaml.Generic.Data.Inputs
{
    public class DateInput : BaseInput
    {
        private string _date;

        public string Date
        {
            get { return _date; }
            set
            { 
                _date = value; 
                OnPropertyChanged("Date");
                OnPropertyChanged("IsInputComplete");
            }
        }

        public DateTime? DateValue
        {
            get
            {
                // The parse is exact and culture-invariant: "05.03.2024" gives 5 March 2024, while
                // "5.3.2024" or partial text gives null.
                if (DateTime.TryParseExact(Date, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                    return date;
                return null;
            }
            set
            {
                // Assigning null is ignored, leaving the current text unchanged.
                if (value != null)
                    Date = value.Value.ToString("dd.MM.yyyy");
            }
        }

        public DateTime? MaxDate { get; set; }
        public DateTime? MinDate { get; set; }

        public override bool IsInputComplete
        {
            get
            {
                // Unparseable or partial text is simply incomplete, never an error.
                if (DateValue == null)
                    return false;

                if (MaxDate != null)
                    if (DateValue > MaxDate.Value)
                        return false;

                if (MinDate != null)
                    if (DateValue < MinDate.Value)
                        return false;

                return true;
            }
        }

        public override bool HasValue => DateValue != null;
    }
}
