using System.Collections.Generic;
using System.Linq;

namespace Dispatcher.Xaml.Generic.Data.Inputs
{
    public class CountersInput : BaseInput
    {
        public List<CounterInput> Counters { get; set; }
        /// <summary>
        /// A null list is neither complete nor valued. An empty list counts as complete, since All
        /// over nothing is true, yet it has no value.
        /// </summary>
        public override bool IsInputComplete => Counters?.All(c => c.IsInputComplete) == true;
        public override bool HasValue => Counters?.Any(c => c.HasValue) == true;
    }
}
