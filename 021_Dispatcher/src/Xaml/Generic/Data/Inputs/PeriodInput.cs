namespace Dispatcher.Xaml.Generic.Data.Inputs
{
    public class PeriodInput : BaseInput
    {
        private DateInput _end;
        private DateInput _begin;

        public DateInput Begin
        {
            get { return _begin; }
            set
            {
                _begin = value;
                PassOnChanges(value);
                OnPropertyChanged("Begin");
                OnPropertyChanged("IsInputComplete");
            }
        }

        public DateInput End
        {
            get { return _end; }
            set
            {
                _end = value;
                PassOnChanges(value);
                OnPropertyChanged("End");
            }
        }

        /// <summary>
        /// Each end is checked only against its own bounds.
        /// </summary>
        public override bool IsInputComplete => Begin?.IsInputComplete == true && End?.IsInputComplete == true;

        /// <summary>
        /// One filled end is enough for HasValue.
        /// </summary>
        public override bool HasValue => Begin?.HasValue == true || End?.HasValue == true;

        /// <summary>
        /// The page types into the ends' Date: a change of either end is a change of the period,
        /// so the page's field list sees it and recomputes whether Next may run.
        /// </summary>
        private void PassOnChanges(DateInput end)
        {
            if (end != null)
                end.PropertyChanged += (sender, args) => OnPropertyChanged("IsInputComplete");
        }
    }
}
