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
    }
}
