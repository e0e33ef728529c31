namespace Garvifen.BusinessObjects.Gioc.ItemData
{
    /// <summary>
    /// One meter of a utilities account as the validation hands it over (the JSON list in the
    /// "counters_list" variable): its previous reading and the new one the client enters.
    /// </summary>
    public class Meter
    {
        public string Number { get; set; }

        public string Name { get; set; }

        public decimal OldValue { get; set; }

        public decimal NewValue { get; set; }
    }
}
