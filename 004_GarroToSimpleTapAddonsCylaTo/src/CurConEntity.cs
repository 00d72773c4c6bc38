/*
 * Holds one current-conditions observation: its time, temperature, feels-like, text, wind and icon
 * values as strings, and a link.
 */
using System;

namespace GarroTo.SimpleTapAddons.CylaTo
{
    public class CurConEntity
    {
        public DateTime obsDate { get; set; }
        public string temperature { get; set; }
        public string realFeel { get; set; }
        public string wxText { get; set; }
        public string url { get; set; }
        public string windDirection { get; set; }
        public string windSpeed { get; set; }
        public string wxIcon { get; set; }


        public CurConEntity()
        {
        }
    }
}
