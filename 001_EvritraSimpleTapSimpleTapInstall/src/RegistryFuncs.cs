using System;
using Microsoft.Win32;

namespace Evritra.SimpleTapResources
{
    /// <summary>
    /// Settings read from SimpleTap's registry key, HKLM\Software\Evritra\SimpleTap.
    /// </summary>
    public static class RegistryFuncs
    {
        private const string SimpleTapKey = @"Software\Evritra\SimpleTap";

        /// <summary>
        /// True when the UseDevelopmentServer value is a non-zero number; false when it is absent.
        /// </summary>
        public static bool UseDevelopmentServer
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SimpleTapKey))
                {
                    object value = key == null ? null : key.GetValue("UseDevelopmentServer");
                    return value != null && Convert.ToInt32(value) != 0;
                }
            }
        }
    }
}
