using System.Collections.Generic;
using System.Linq;

namespace Dispatcher.Xaml.Generic.Data.Inputs
{
    public class CountersInput : BaseInput
    {
        private List<CounterInput> _counters;

        /// <summary>
        /// The page types into each meter's readings: a meter's change is a change of this field,
        /// so the page's field list sees it and recomputes whether Next may run.
        /// </summary>
        public List<CounterInput> Counters
        {
            get { return _counters; }
            set
            {
                _counters = value;
                value?.ForEach(c => c.PropertyChanged += (sender, args) => OnPropertyChanged("IsInputComplete"));
            }
        }

        /// <summary>
        /// A null list is neither complete nor valued. An empty list counts as complete, since All
        /// over nothing is true, yet it has no value.
        /// </summary>
        public override bool IsInputComplete => Counters?.All(c => c.IsInputComplete) == true;
        public override bool HasValue => Counters?.Any(c => c.HasValue) == true;
    }
}
