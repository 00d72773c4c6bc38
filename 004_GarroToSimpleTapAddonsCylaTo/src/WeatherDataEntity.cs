/*
 * Holds one location's weather: fetch time, city name, speed, and pre-created warning,
 * current-conditions and three-day forecast objects that the parsers fill in place.
 */
using System;

namespace GarroTo.SimpleTapAddons.CylaTo
{
    public class WeatherDataEntity
    {
        public DateTime lastUpdate { get; set; }
        public string cityName { get; set; }
        public string speed { get; set; }

        public WatchWarnEnity warning = new WatchWarnEnity();
        public CurConEntity current = new CurConEntity();

        public ForecastDayEntity[] days = new ForecastDayEntity[3];
    }
}
