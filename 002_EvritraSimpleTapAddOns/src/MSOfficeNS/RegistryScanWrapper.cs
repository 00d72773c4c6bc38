/*
 * Static helpers over one shared registry key. OpenSubKey picks a hive and stores the child key it
 * opens, and every other method reads, lists or closes that same stored key. OpenSubKey must have
 * succeeded before the others are called. All callers share the key, so the last successful open
 * decides what later calls see.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;
using Evritra.TVT.Core.Logging;

namespace Evritra.SimpleTapAddOns.MSOfficeNS
{
    internal class RegistryScanWrapper
    {
        /// <summary>
        /// Set only by a successful OpenSubKey; a failed open leaves the previous key in place.
        /// </summary>
        private static RegistryKey m_currentRegistryKey;
        
        private const string uexception = "unhandled exception";

        private const string openSubKey = "RegistryScanWrapper.OpenSubKey";
        
        public static bool OpenSubKey(RootKeys root, string keyPath)
        {
            RegistryKey currentRegistryRoot;
            switch (root)
            {
                case RootKeys.HLM:
                    currentRegistryRoot = Registry.LocalMachine;
                    break;

                case RootKeys.HCU:
                    currentRegistryRoot = Registry.CurrentUser;
                    break;

                // Any root other than HLM or HCU is refused without touching the stored key.
                default:
                    return false;
            }
            try
            {
                RegistryKey childKey = currentRegistryRoot.OpenSubKey(keyPath);
                if (childKey != null)
                {
                    m_currentRegistryKey = childKey;
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                // Errors while opening are logged with the uexception text under the openSubKey
                // source.
                CLog.writeException(uexception,openSubKey,e);
            }
            return false;
        }

        public static void CloseSubKey()
        {
            m_currentRegistryKey.Close();
        }

        public static string[] GetSubKeyNames()
        {
            return m_currentRegistryKey.GetSubKeyNames();
        }

        public static RegistryValueKind GetValueKind(string str)
        {
            return m_currentRegistryKey.GetValueKind(str);
        }

        /// <summary>
        /// Keeps only subkey names that parse as numbers in the invariant culture and returns them
        /// highest first. For example, subkeys 14.0, 15.0 and Common give [15, 14].
        /// </summary>
        public static List<double> GetSubKeyIntegerValues()
        {
            string[] registrySubKeyList = m_currentRegistryKey.GetSubKeyNames();
            List<double> intSubKeyList = new List<double>();
            foreach (string subKey in registrySubKeyList)
            {
                double val = 0;
                bool isValidDouble = Double.TryParse(subKey, NumberStyles.Any, CultureInfo.InvariantCulture, out val);
                if (isValidDouble)
                {
                    intSubKeyList.Add(val);
                }
            }
            intSubKeyList.Sort();
            intSubKeyList.Reverse();
            return intSubKeyList;
        }

        public static Object GetData(string name, string defaultValue)
        {
            // When the named value is absent, defaultValue is returned instead.
            return m_currentRegistryKey.GetValue(name, defaultValue);
        }

    }
}
