/*
 * Holds a saved or searched city. All fields start as empty strings, and an empty city marks an
 * unused registry slot.
 */
namespace GarroTo.SimpleTapAddons.CylaTo
{
    public class LocationEntity
    {
        public string city { get; set; }
        public string countryCode { get; set; }
        public string countryName { get; set; }
        public string adminArea { get; set; }
        public string cityId { get; set; }


        public LocationEntity()
        {
            city = "";
            countryCode = "";
            countryName = "";
            adminArea = "";
            cityId = "";
        }
        /// <summary>
        /// US cities show as "city, adminArea", and others add the country code, as in "Lyon,
        /// Rhône(FR)". A non-US entity with no city gives an empty string.
        /// </summary>
        public override string ToString()
        {
            if (countryCode == "US")
            {
                return string.Format("{0}, {1}", city, adminArea);
            }
            else if (!string.IsNullOrEmpty(city))
            {
                return string.Format("{0}, {1}({2})", city, adminArea, countryCode);
            }
            else
            {
                return "";
            }
        }
    }
}
