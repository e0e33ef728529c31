namespace Garvifen.BusinessObjects.Event
{
    /// <summary>
    /// Callers bind to these names, so keep the property spellings, TimeOccured included.
    /// </summary>
    public class EventLog
    {
        public int EventLogID { get; set; }
        public int EventSourceID { get; set; }
        public int EventID { get; set; }
        public System.DateTime TimeOccured { get; set; }
        public string BinData { get; set; }
    }
}
