using System;
using System.IO.Compression;

namespace Evritra.SimpleTap.SimpleTapInstaller
{
    /// <summary>
    /// Unpacks a .staddon package, which is a zip archive.
    /// </summary>
    internal static class Inflator
    {
        /// <summary>
        /// Extracts every entry of the package into folder; false, after logging, when the package
        /// can't be read or an entry can't be written.
        /// </summary>
        public static bool Extract(string package, string folder)
        {
            try
            {
                ZipFile.ExtractToDirectory(package, folder);
                return true;
            }
            catch (Exception ex)
            {
                Evritra.TVT.Core.Logging.CLog.writeException(
                    "Extracting package '" + package + "'",
                    SimpleTapInstallerLogInfo.methodName(),
                    ex);
                return false;
            }
        }
    }
}
