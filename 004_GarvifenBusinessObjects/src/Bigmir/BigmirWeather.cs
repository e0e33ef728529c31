using System;

namespace Garvifen.BusinessObjects.Bigmir
{
    /// <summary>
    /// A weather forecast shown on the idle screen.
    /// </summary>
    public class BigmirWeather
    {
        public DateTime Date { get; set; }

        public int WeatherTypeId { get; set; }

        public string WeatherTypeDescr { get; set; }

        public string CityName { get; set; }

        public int TempNight { get; set; }

        public int TempDay { get; set; }
    }
}
