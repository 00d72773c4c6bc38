/*
 * Holds one forecast period's icon, short text, and high and low temperatures, all as strings.
 */
namespace GarroTo.SimpleTapAddons.CylaTo
{
    public class ForecastEntity
    {
        public string weatherIcon { get; set; }
        public string shortText { get; set; }
        public string highTemp { get; set; }
        public string lowTemp { get; set; }

    }
}
