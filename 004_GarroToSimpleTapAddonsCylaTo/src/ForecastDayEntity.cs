/*
 * Holds one forecast day: its date, weekday text and link, with separate day and night parts that
 * the constructor creates so neither starts null.
 */
using System;

namespace GarroTo.SimpleTapAddons.CylaTo
{
    public class ForecastDayEntity
    {
        public DateTime obsDate { get; set; }
        public string weekDay { get; set; }
        public ForecastEntity day;
        public ForecastEntity night;
        public string url { get; set; }

        public ForecastDayEntity()
        {

            this.day = new ForecastEntity();
            this.night = new ForecastEntity();
        }
    }
}
