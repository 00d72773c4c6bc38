/*
 * Saves the add-on's settings under one key in the current user's registry hive. The key holds the
 * language, the metric flag, the active city index and up to MaxLocs saved cities, each city in
 * its own subkey. Every read opens the key with CreateSubKey, so a read also creates an empty key
 * when none exists. A city slot counts as empty when its city value is empty. InsertLocation
 * relies on Exists and FindNextFree scanning slots in order, and GetActiveCity fills slot 0 with a
 * default city when the active slot is empty.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace GarroTo.SimpleTapAddons.CylaTo
{
    public static class RegistryAccess
    {

        private static string _RegistryPrefix = @"Software\Evritra\SimpleTap\Add-ons\GarroTo.com\GarroTo\Settings";
        /// <summary>
        /// Number of city slots; slot indexes run from 0 to MaxLocs - 1.
        /// </summary>
        public const int MaxLocs = 5;

        /// <summary>
        /// Both values are stored as strings; GetLangId converts langid back with Convert.ToInt32.
        /// </summary>
        public static void SetLang(int langId = 1, string code = "en-us")
        {
            RegistryKey baseKey = Registry.CurrentUser;
            baseKey = baseKey.CreateSubKey(_RegistryPrefix);
            baseKey.SetValue("langid", langId.ToString());
            baseKey.SetValue("langCode", code);
        }
        /// <summary>
        /// Returns the saved language. If either value is missing or unreadable, it returns the
        /// language guessed from the thread's UI culture instead.
        /// </summary>
        public static LanguagesEntity GetLangId()
        {

            LanguagesEntity le = new LanguagesEntity();

            RegistryKey baseKey = Registry.CurrentUser;

            le.langId = 1;

            baseKey = baseKey.CreateSubKey(_RegistryPrefix);
            try
            {
                // A missing value makes GetValue return null, so ToString throws and the catch
                // marks the result with -1.
                le.langId = Convert.ToInt32(baseKey.GetValue("langid").ToString());
                le.langCode = baseKey.GetValue("langCode").ToString();
            }
            catch
            {
                le.langId = -1;
            }

            if (le.langId == -1)
            {
                try
                {
                    le = GlobalizationUtils.GuessCulture();
                }
                catch
                {
                    le.langId = 1;
                    le.langCode = "en-US";
                }
            }
            return le;
        }

        public static void SetIsMetric(bool isMetric)
        {
            RegistryKey baseKey = Registry.CurrentUser;
            baseKey = baseKey.CreateSubKey(_RegistryPrefix);
            if (isMetric)
            {
                baseKey.SetValue("metric", "true");
            }
            else
            {
                baseKey.SetValue("metric", "false");
            }
        }

        public static bool GetIsMetric()
        {
            RegistryKey baseKey = Registry.CurrentUser;
            baseKey = baseKey.CreateSubKey(_RegistryPrefix);
            // Stored as the text "true" or "false", and a missing value reads as "false". Text
            // that Convert.ToBoolean rejects also gives false.
            string result = baseKey.GetValue("metric", "false").ToString();
            bool bresult = false;
            try
            {
                bresult = Convert.ToBoolean(result);

            }
            catch
            {
                bresult = false;
            }
            return bresult;
        }

        public static void SetActiveLocationIndex(int id)
        {
            RegistryKey baseKey = Registry.CurrentUser;

            // Clamps the index into the slot range, so 7 is stored as 4 and -2 as 0.
            if (id >= MaxLocs)
            {
                id = MaxLocs - 1;
            }
            if (id < 0)
            {
                id = 0;
            }

            baseKey = baseKey.CreateSubKey(_RegistryPrefix);
            baseKey.SetValue("activeCity", id.ToString());
        }

        public static int GetActiveLocationIndex()
        {
            RegistryKey baseKey = Registry.CurrentUser;

            baseKey = baseKey.CreateSubKey(_RegistryPrefix);
            // The stored value is returned without clamping. A missing value or text that does not
            // parse gives 0.
            string result = baseKey.GetValue("activeCity", "0").ToString();
            int activeIndex = 0;
            try
            {
                activeIndex = Convert.ToInt32(result);

            }
            catch
            {
                activeIndex = 0;
            }
            return activeIndex;
        }


        public static void WriteLocation(int locationId, LocationEntity regLoc)
        {
            // Slot subkeys carry a two-digit index, so slot 3 is "location03".
            string key = string.Format(@"{0}\location{1}", _RegistryPrefix, locationId.ToString().PadLeft(2, '0'));
            RegistryKey baseKey = Registry.CurrentUser;
            baseKey = baseKey.CreateSubKey(key);
            // If any field is null, SetValue throws and the catch writes empty strings to all five
            // values. The slot then reads as empty, even if some values were written before the
            // failure.
            try
            {
                baseKey.SetValue("adminArea", regLoc.adminArea);
                baseKey.SetValue("city", regLoc.city);
                baseKey.SetValue("cityId", regLoc.cityId);
                baseKey.SetValue("countryCode", regLoc.countryCode);
                baseKey.SetValue("countryName", regLoc.countryName);

            }
            catch
            {
                baseKey.SetValue("adminArea", "");
                baseKey.SetValue("city", "");
                baseKey.SetValue("cityId", "");
                baseKey.SetValue("countryCode", "");
                baseKey.SetValue("countryName", "");
            }

        }
        /// <summary>
        /// Reads the slot named by the active index. If that slot is empty, writes a default city
        /// into slot 0, points the active index there and returns that city instead of an empty
        /// one.
        /// </summary>
        public static LocationEntity GetActiveCity()
        {
            int locId = GetActiveLocationIndex();
            LocationEntity loc = ReadLocation(locId);
            //do a litte error Checking here for defaults
            if (loc.city == "")
            {
                loc.adminArea = "New York";
                loc.city = "New York";
                loc.countryCode = "US";
                loc.countryName = "United States";
                loc.cityId = "10017|US";
                WriteLocation(0, loc);
                RegistryAccess.SetActiveLocationIndex(0);
            }

            return loc;
        }
        /// <summary>
        /// Returns an entity with empty fields when the slot's city value is missing or empty.
        /// Otherwise it reads all five values, and any other value that is missing makes ToString
        /// on null throw.
        /// </summary>
        public static LocationEntity ReadLocation(int locationId)
        {
            LocationEntity rl = new LocationEntity();
            string key = string.Format(@"{0}\location{1}", _RegistryPrefix, locationId.ToString().PadLeft(2, '0'));
            RegistryKey baseKey = Registry.CurrentUser;
            baseKey = baseKey.CreateSubKey(key);
            rl.city = baseKey.GetValue("city", "").ToString();
            if (rl.city != "")
            {
                rl.adminArea = baseKey.GetValue("adminArea").ToString();
                rl.city = baseKey.GetValue("city").ToString();
                rl.cityId = baseKey.GetValue("cityId").ToString();
                rl.countryCode = baseKey.GetValue("countryCode").ToString();
                rl.countryName = baseKey.GetValue("countryName").ToString();
            }
            baseKey.Close();

            return rl;
        }

        /// <summary>
        /// Returns five entries, one per slot in index order, with empty slots included, so a list
        /// position equals its slot index.
        /// </summary>
        public static List<LocationEntity> GetAllLocations()
        {
            List<LocationEntity> rv = new List<LocationEntity>();

            for (int i = 0; i < MaxLocs; i++)
            {
                LocationEntity rl = ReadLocation(i);
                rv.Add(rl);
            }
            return rv;
        }

        /// <summary>
        /// Returns an empty string on success, when the city is written into the lowest empty slot.
        /// Otherwise it returns a message saying the city is already saved or that no slot is free.
        /// </summary>
        public static string InsertLocation(LocationEntity rl)
        {
            string rv = "";
            int locId = RegistryAccess.Exists(rl);
            if (locId < 0)
            {
                locId = RegistryAccess.FindNextFree();
                if (locId > -1)
                {
                    RegistryAccess.WriteLocation(locId, rl);
                }
                else
                {
                    rv = "No Slots Available";
                }
            }
            else
            {
                rv = "Location Exists";

            }
            return rv;

        }
        /// <summary>
        /// A slot matches on an equal cityId, or on equal city, country code and admin area
        /// together. Returns the first matching index, or -1 if none matches. Empty slots are
        /// skipped, so an incoming empty cityId cannot match them.
        /// </summary>
        public static int Exists(LocationEntity loc)
        {
            for (int i = 0; i < MaxLocs; i++)
            {
                LocationEntity rl = ReadLocation(i);
                if (rl.city != "")
                {
                    if (rl.cityId == loc.cityId || ((rl.city == loc.city) && (rl.countryCode == loc.countryCode) && (rl.adminArea == loc.adminArea)))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the lowest slot whose city is empty, or -1 when all MaxLocs slots hold a city.
        /// </summary>
        public static int FindNextFree()
        {
            for (int i = 0; i < MaxLocs; i++)
            {
                LocationEntity rl = ReadLocation(i);
                if (rl.city == "")
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
