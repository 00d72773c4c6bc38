/*
 * Fetches XML from a remote weather widget service through webxmlDAL.GetXML and maps it into
 * entity objects. SearchCity builds a city search query and turns each location element into a
 * LocationEntity. getWeatherData fetches one location's data, creates a WeatherDataEntity, then
 * fills its pre-created current, warning and days members by calling ParseCurcon, ParseWatchWarn
 * and ParseForcast in that order. The parsers write into objects the caller passes in rather than
 * returning new ones, so those targets must already exist. WeatherUtils turns raw icon codes and
 * wind bearings into display values, the latter through localized strings from GlobalizationUtils.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Globalization;

namespace GarroTo.SimpleTapAddons.CylaTo
{
    static class CylaTosDAL
    {
        /// <summary>
        /// Base address for the city search; getWeatherData writes the same prefix out in its own
        /// format string, so a change of host has to be made in both places.
        /// </summary>
        const string urlPrefix = "http://tile.forecast.example/widget/tile/";


        /// <summary>
        /// Returns one LocationEntity per location element, in document order; on no match, a null
        /// document or an exception the list is returned empty, never null.
        /// </summary>
        public static List<LocationEntity> SearchCity ( string searchText, int langId = 1 )
        {
            List<LocationEntity> cityList = new List<LocationEntity>();
            XmlDocument xmlDoc = null;

            // EscapeDataString percent-encodes the search text, so "New York" is sent as
            // "New%20York" and an ampersand in the text cannot start a new query parameter.
            string locServiceUrl = urlPrefix + "city-find.asp?location=" + Uri.EscapeDataString ( searchText );
            // Language 1 is the default and is left off the query; any other id is appended as
            // langid.
            if ( langId != 1 )
                locServiceUrl += ( "&langid=" + langId.ToString() );

            try
            {
                xmlDoc = webxmlDAL.GetXML ( locServiceUrl, 10 );

                if ( xmlDoc != null && xmlDoc.GetElementsByTagName ( "location" ).Count > 0 )
                {
                    for ( int i = 0 ; i < xmlDoc.GetElementsByTagName ( "location" ).Count ; i++ )
                    {
                        LocationEntity tmpLoc = new LocationEntity();

                        XmlElement location = xmlDoc.GetElementsByTagName ( "location" ).Item ( i ) as XmlElement;

                        // GetAttribute returns an empty string for a missing attribute, so absent
                        // fields end up as "" rather than null.
                        tmpLoc.city = location.GetAttribute ( "city" );
                        tmpLoc.countryName = location.GetAttribute ( "country" );
                        tmpLoc.countryCode = location.GetAttribute ( "countryCode" );
                        tmpLoc.adminArea = location.GetAttribute ( "adminArea" );

                        // The id comes from the element's own location attribute, not from a child
                        // node.
                        tmpLoc.cityId = location.GetAttribute ( "location" );

                        cityList.Add ( tmpLoc );
                    }
                }
            }
            catch
            {
                // Any failure in fetching or parsing is swallowed; entries added before the
                // failure stay in the returned list.
                xmlDoc = null;
            }

            return cityList;
        }

        /// <summary>
        /// Returns null when the fetch gives no document, the first city element is empty, or an
        /// exception occurs before the entity is created. If ParseForcast throws later, the partly
        /// filled entity is still returned.
        /// </summary>
        public static WeatherDataEntity getWeatherData ( string locID, string langId = "1", string isMetric = "0" )
        {
            string weatherServiceUrl = string.Format ( "http://tile.forecast.example/widget/tile/weather-data.asp?location={0}&LangId={1}&metric={2}", locID, langId, isMetric );

            WeatherDataEntity wde = null;

            XmlDocument xmlDoc = null;
            try
            {
                xmlDoc = webxmlDAL.GetXML ( weatherServiceUrl, 10 );

                if ( xmlDoc != null )
                {
                    // An empty city element means no data. A missing one makes Item(0) null, so
                    // reading InnerText throws and control lands in the catch below.
                    string addr = xmlDoc.GetElementsByTagName ( "city" ).Item ( 0 ).InnerText;
                    if ( string.IsNullOrEmpty ( addr ) )
                    {
                        xmlDoc = null;
                    }
                    else
                    {
                        wde = new WeatherDataEntity();

                        // Records when this fetch happened, in UTC, not when the data was
                        // observed.
                        wde.lastUpdate = DateTime.UtcNow;
                        wde.cityName = xmlDoc.GetElementsByTagName ( "city" ).Item ( 0 ).InnerText;
                        wde.speed = xmlDoc.GetElementsByTagName ( "speed" ).Item ( 0 ).InnerText;

                        //current condition
                        ParseCurcon ( xmlDoc, wde.current );

                        // ParseCurcon and ParseWatchWarn catch their own errors, so a broken
                        // section leaves those members partly filled or at defaults. ParseForcast
                        // has no catch, so a malformed day ends in the outer catch.
                        ParseWatchWarn ( xmlDoc, wde.warning );
                        ParseForcast ( xmlDoc, wde.days );
                    }
                }
            }
            catch ( Exception )
            {
                xmlDoc = null;
            }

            return wde;
        }

        /// <summary>
        /// Writes one entry per day element, in document order, so fdAr needs at least as many
        /// slots as there are days. A day missing any child element throws out of this method.
        /// </summary>
        public static void ParseForcast ( XmlDocument xmlDoc, ForecastDayEntity[] fdAr )
        {
            // Dates are parsed with US rules, month first, whatever the machine's culture.
            CultureInfo en = new CultureInfo ( "en-us" );

            int i = 0;
            foreach ( XmlNode day in xmlDoc.GetElementsByTagName ( "day" ) )
            {
                XmlElement dayElem = day as XmlElement;

                XmlElement partElem = null;

                // The lines below write straight into day and night, so a new ForecastDayEntity
                // must come with both parts already created.
                fdAr[ i ] = new ForecastDayEntity();

                // Searching from dayElem limits each lookup to this day's own descendants.
                fdAr[ i ].obsDate = Convert.ToDateTime ( dayElem.GetElementsByTagName ( "obsdate" ).Item ( 0 ).InnerText, en );
                fdAr[ i ].weekDay = dayElem.GetElementsByTagName ( "daycode" ).Item ( 0 ).InnerText;
                fdAr[ i ].url = dayElem.GetElementsByTagName ( "url" ).Item ( 0 ).InnerText;

                //Day time
                partElem = dayElem.GetElementsByTagName ( "daytime" ).Item ( 0 ) as XmlElement;
                // Temperatures are trimmed; text and icon values are kept as sent.
                fdAr[ i ].day.highTemp = partElem.GetElementsByTagName ( "hightemperature" ).Item ( 0 ).InnerText.Trim ();
                fdAr[ i ].day.lowTemp = partElem.GetElementsByTagName ( "lowtemperature" ).Item ( 0 ).InnerText.Trim ();
                fdAr[ i ].day.shortText = partElem.GetElementsByTagName ( "txtshort" ).Item ( 0 ).InnerText;
                fdAr[ i ].day.weatherIcon = partElem.GetElementsByTagName ( "weathericon" ).Item ( 0 ).InnerText;

                // The night part reads the same tag names from the nighttime element.
                partElem = dayElem.GetElementsByTagName ( "nighttime" ).Item ( 0 ) as XmlElement;
                fdAr[ i ].night.highTemp = partElem.GetElementsByTagName ( "hightemperature" ).Item ( 0 ).InnerText.Trim ();
                fdAr[ i ].night.lowTemp = partElem.GetElementsByTagName ( "lowtemperature" ).Item ( 0 ).InnerText.Trim ();
                fdAr[ i ].night.shortText = partElem.GetElementsByTagName ( "txtshort" ).Item ( 0 ).InnerText;
                fdAr[ i ].night.weatherIcon = partElem.GetElementsByTagName ( "weathericon" ).Item ( 0 ).InnerText;

                i++;
            }
        }


        /// <summary>
        /// Fills cc in place. On any error, filling stops and fields already set are kept;
        /// assigning null in the catch only changes the local parameter, never the caller's object.
        /// </summary>
        public static void ParseCurcon ( XmlDocument xmlDoc, CurConEntity cc )
        {
            CultureInfo en = new CultureInfo ( "en-us" );

            try
            {
                XmlElement curcon = xmlDoc.GetElementsByTagName ( "currentconditions" ).Item ( 0 ) as XmlElement;

                // Same US date rules as ParseForcast.
                cc.obsDate = Convert.ToDateTime ( curcon.GetElementsByTagName ( "observationtime" ).Item ( 0 ).InnerText, en );
                //Temperature
                cc.temperature = curcon.GetElementsByTagName ( "temperature" ).Item ( 0 ).InnerText;
                cc.realFeel = curcon.GetElementsByTagName ( "realfeel" ).Item ( 0 ).InnerText;

                cc.wxText = curcon.GetElementsByTagName ( "weathertext" ).Item ( 0 ).InnerText;

                //Wind
                cc.windDirection = curcon.GetElementsByTagName ( "winddirection" ).Item ( 0 ).InnerText;
                cc.windSpeed = curcon.GetElementsByTagName ( "windspeed" ).Item ( 0 ).InnerText;
                // A numeric bearing is replaced by compass text, e.g. "200" gives sector 6, the
                // "south" string. Non-numeric text makes ToDecimal throw, and the empty catch
                // keeps the raw value.
                try
                {
                    decimal winddir = Convert.ToDecimal ( cc.windDirection, en );
                    cc.windDirection = WeatherUtils.windDirection ( winddir );
                }
                catch { }

                cc.wxIcon = curcon.GetElementsByTagName ( "weathericon" ).Item ( 0 ).InnerText;

                cc.url = curcon.GetElementsByTagName ( "url" ).Item ( 0 ).InnerText;
            }
            catch
            {
                cc = null;
            }
        }

        public static void ParseWatchWarn ( XmlDocument xmlDoc, WatchWarnEnity ww )
        {
            try
            {
                // A missing watchwarnareas element leaves watchwarn null, so the next line throws
                // and the catch sets the fallback values.
                XmlElement watchwarn = xmlDoc.GetElementsByTagName ( "watchwarnareas" ).Item ( 0 ) as XmlElement;
                string flag = watchwarn.GetAttribute ( "isactive" );
                ww.url = watchwarn.GetElementsByTagName ( "url" ).Item ( 0 ).InnerText;

                // Only an attribute of exactly "1" sets the flag; any other value leaves isActive
                // as it was.
                if ( flag == "1" )
                    ww.isActive = true;
            }
            catch
            {
                ww.isActive = false;
                // Fallback link used when the warning section cannot be read.
                ww.url = "http://www.forecast.example";
            }
        }



    }



    public static class WeatherUtils
    {
        /// <summary>
        /// Folds several raw icon codes into one shared name. A code not listed only gets a "c"
        /// prefix, e.g. "09" becomes "c09", and one already starting with "c" comes back unchanged.
        /// </summary>
        public static string wxIcon2curIcon ( string iconCode )
        {
            switch ( iconCode )
            {
                case "01":
                case "02":
                    iconCode = "c01_02";
                    break;
                case "03":
                case "04":
                case "05":
                    iconCode = "c03_04_05";
                    break;
                case "06":
                case "07":
                case "08":
                    iconCode = "c06_07_08";
                    break;
                case "12":
                case "13":
                case "39":
                case "40":
                    iconCode = "c12_13_39_40";
                    break;
                case "15":
                case "41":
                case "42":
                    iconCode = "c15_41_42";
                    break;
                case "16":
                case "17":
                    iconCode = "c16_17";
                    break;
                case "19":
                case "43":
                    iconCode = "c19_43";
                    break;
                case "20":
                case "21":
                    iconCode = "c20_21";
                    break;
                case "22":
                case "23":
                case "44":
                    iconCode = "c22_23_44";
                    break;
                case "24":
                case "25":
                case "26":
                    iconCode = "c24_25_26";
                    break;
                case "34":
                case "35":
                case "36":
                case "37":
                    iconCode = "c34_35_36_37";
                    break;
            }

            // Every grouped name already begins with "c", so only unmapped codes are prefixed
            // here.
            if ( !iconCode.StartsWith ( "c" ) )
                iconCode = "c" + iconCode;

            return iconCode;
        }

        /// <summary>
        /// Returns the localized name of one of twelve compass sectors for a bearing in degrees.
        /// </summary>
        public static string windDirection ( decimal windDir )
        {
            string windDirDesp = "";

            // normalize the direction value
            int fixedWindDir = ( int ) ( windDir % 360 );

            //divide into 12 parts
            int divPart = fixedWindDir / 30;

            switch ( divPart )
            {
                case 0:
                    windDirDesp = GlobalizationUtils.GetString ( "north" );
                    break;

                case 1:
                    windDirDesp = GlobalizationUtils.GetString ( "northnortheast" );
                    break;

                case 2:
                    windDirDesp = GlobalizationUtils.GetString ( "eastnortheast" );
                    break;

                case 3:
                    windDirDesp = GlobalizationUtils.GetString ( "east" );
                    break;

                case 4:
                    windDirDesp = GlobalizationUtils.GetString ( "eastsoutheast" );
                    break;

                case 5:
                    windDirDesp = GlobalizationUtils.GetString ( "southsoutheast" );
                    break;

                case 6:
                    windDirDesp = GlobalizationUtils.GetString ( "south" );
                    break;

                case 7:
                    windDirDesp = GlobalizationUtils.GetString ( "southsouthwest" );
                    break;

                case 8:
                    windDirDesp = GlobalizationUtils.GetString ( "westsouthwest" );
                    break;

                case 9:
                    windDirDesp = GlobalizationUtils.GetString ( "west" );
                    break;

                case 10:
                    windDirDesp = GlobalizationUtils.GetString ( "westnorthwest" );
                    break;

                case 11:
                    windDirDesp = GlobalizationUtils.GetString ( "northnorthwest" );
                    break;
            }

            // The result is empty when no case matched.
            return windDirDesp;
        }

    }
}
