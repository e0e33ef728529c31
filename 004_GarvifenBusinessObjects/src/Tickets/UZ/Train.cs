using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Garvifen.BusinessObjects.Tickets.UZ
{
    /// <summary>
    /// A train found for the route and date of the railway tickets service.
    /// </summary>
    public class Train
    {
        /// <summary>The train's number and name.</summary>
        public string Name { get; set; }

        public string DepartureStation { get; set; }

        public string ArrivalStation { get; set; }

        public DateTime DepartureDate { get; set; }

        public DateTime ArrivalDate { get; set; }

        /// <summary>Time in travel as the server sends it ("hh:mm").</summary>
        public string TravelTime { get; set; }

        /// <summary>TravelTime as a time span; zero when it cannot be read.</summary>
        [JsonIgnore]
        public TimeSpan TravelTimeTS
        {
            get
            {
                TimeSpan result;
                return TimeSpan.TryParse(TravelTime, CultureInfo.InvariantCulture, out result) ? result : TimeSpan.Zero;
            }
        }
    }
}
