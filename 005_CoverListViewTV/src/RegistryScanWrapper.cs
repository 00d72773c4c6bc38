/*
 * Keeps one shared "current" registry key in a static field so that callers can work on it in
 * steps. OpenSubKey or CreateSubKey picks HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER and stores the
 * key it gets there. SetValue, GetSubKeyNames, GetData and CloseSubKey then act on that stored
 * key, so one of the first two must succeed before any of them is called. Open and create report
 * failure as false instead of throwing.
 */
using Microsoft.Win32;
using System;
using Evritra.SimpleTapAddOns.MSOfficeNS;

namespace CoverListViewTV
{
    class RegistryScanWrapper
    {
        /// <summary>
        /// Shared by all callers and replaced on each successful open or create; CloseSubKey does
        /// not clear it.
        /// </summary>
        private static RegistryKey m_currentRegistryKey;

        /// <summary>
        /// Opens the key without write access, so use CreateSubKey before SetValue. A missing key
        /// returns false and leaves the previous current key in place.
        /// </summary>
        public static bool OpenSubKey(RootKeys root, string keyPath)
        {
            RegistryKey regRoot;
            RegistryKey subKey = null;
            if (root == RootKeys.HLM)
                regRoot = Registry.LocalMachine;
            else if (root == RootKeys.HCU)
                regRoot = Registry.CurrentUser;
            else
                return false;
            try
            {
                subKey = regRoot.OpenSubKey(keyPath);
                if (subKey != null)
                {
                    m_currentRegistryKey = subKey;
                    return true;
                }
                else
                    return false;
            }
            catch (ArgumentNullException)
            { }
            catch (System.ArgumentException)
            { }
            catch (System.ObjectDisposedException)
            { }
            catch (System.Security.SecurityException)
            { }
            // Reached only after a caught exception, when subKey is still null, so this returns
            // false.
            return subKey != null;
        }

        /// <summary>
        /// Opens the key if it already exists, otherwise creates it; either way the key is
        /// writable.
        /// </summary>
        public static bool CreateSubKey(RootKeys root, string subkeypath)
        {
            RegistryKey regRoot;
            RegistryKey regSubKey = null;
            if (root == RootKeys.HLM)
                regRoot = Registry.LocalMachine;
            else if (root == RootKeys.HCU)
                regRoot = Registry.CurrentUser;
            else
                return false; 
            try
            {
                regSubKey = regRoot.CreateSubKey(subkeypath);
            }
            catch (System.ArgumentNullException)
            { }
            catch (System.ArgumentException)
            { }
            catch (System.ObjectDisposedException)
            { }
            catch (System.Security.SecurityException)
            { }
            if (regSubKey != null)
            {
                m_currentRegistryKey = regSubKey;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// The listed exceptions are swallowed, so a failed write gives no signal to the caller.
        /// </summary>
        public static void SetValue(string name, object value, RegistryValueKind valuekind)
        {
            try
            {
                m_currentRegistryKey.SetValue(name, value, valuekind);
            }
            catch (ArgumentNullException)
            { }
            catch (System.ArgumentException)
            { }
            catch (System.ObjectDisposedException)
            { }
            catch (System.Security.SecurityException)
            { }
        }

        public static void CloseSubKey()
        {
            m_currentRegistryKey.Close();
        }

        public static string[] GetSubKeyNames()
        {
            return m_currentRegistryKey.GetSubKeyNames();
        }

        public static object GetData(string name, string defaultValue)
        {
            // Gives back defaultValue when no value with this name exists.
            return m_currentRegistryKey.GetValue(name, defaultValue);
        }
    }
}
