using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.GenericPageProperties.Properties
{
    /// <summary>
    /// The readings of several meters; they are stored as a JSON list of Number, CurrentValue and
    /// PreviousValue.
    /// </summary>
    public class CountersProperty : Property
    {
        public List<CounterProperty> Counters { get; set; }

        public override string SerializeValue()
        {
            return JsonConvert.SerializeObject(Counters?.Select(c => new { c.Number, c.CurrentValue, c.PreviousValue }));
        }
    }
}
