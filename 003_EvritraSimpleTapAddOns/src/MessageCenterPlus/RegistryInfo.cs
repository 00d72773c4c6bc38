namespace Evritra.SimpleTapAddOns.MessageCenterPlus
{
    using Microsoft.Win32;

    /// <summary>
    /// Reads where Message Center Plus is installed.
    /// </summary>
    public class RegistryInfo
    {
        /// <summary>
        /// The folder named by the value valueName of the HKLM key keyPath; empty when the key or
        /// the value is absent.
        /// </summary>
        public string GetLaunchPath(string keyPath, string valueName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                object value = key == null ? null : key.GetValue(valueName);
                return value == null ? string.Empty : value.ToString();
            }
        }
    }
}
