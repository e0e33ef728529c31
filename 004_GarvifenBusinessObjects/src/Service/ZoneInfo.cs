namespace Garvifen.BusinessObjects.Service
{
    /// <summary>
    /// The zone (country) a service works in.
    /// </summary>
    public class ZoneInfo
    {
        public string CountryISOCode { get; set; }
    }
}
