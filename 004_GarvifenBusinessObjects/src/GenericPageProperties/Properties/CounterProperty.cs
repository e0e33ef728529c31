using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.GenericPageProperties.Properties
{
    /// <summary>
    /// The current and previous readings of one meter.
    /// </summary>
    public class CounterProperty : Property
    {
        public string Number { get; set; }
        public decimal? CurrentValue { get; set; }
        public decimal? PreviousValue { get; set; }

        public override string SerializeValue()
        {
            return JsonConvert.SerializeObject(new { Number, CurrentValue, PreviousValue });
        }
    }
}
