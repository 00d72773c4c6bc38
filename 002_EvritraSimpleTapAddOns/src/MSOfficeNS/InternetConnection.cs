/*
 * Reports whether the machine is online by resolving a fixed public host name through DNS, and
 * treats any failure to resolve as offline.
 */
using System;
using System.Net;

namespace Evritra.SimpleTapAddOns.MSOfficeNS
{
    /// <summary>
    /// Check Internet Access availability
    /// </summary>
    public sealed class InternetConnection
    {
        private InternetConnection()
        {
        }

        /// <summary>
        /// Method to check that device is connected to internet using DNS
        /// </summary>
        /// <returns></returns>        
        public static bool CheckConnection()
        {
            //try to get the host entry of google.com and return true if no exception thrown            
            try
            {
                // The lookup blocks the caller until the name resolves or fails. The resolved
                // addresses are discarded, because only success matters.
                Dns.GetHostEntry("www.google.com");

                return true;
            }
            //catch the exception and dont log it as it indicates that there is no internet connection
            catch (Exception)
            {
                return false;
            }
        }
    }
}
