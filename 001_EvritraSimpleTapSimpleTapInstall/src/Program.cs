using System;
using System.IO;
using System.Linq;
using Evritra.SimpleTap.SimpleTapPackage;

namespace Evritra.SimpleTap.SimpleTapInstaller
{
    /// <summary>
    /// The installer's start: SimpleTapInstaller &lt;package.staddon&gt; installs an add-on package
    /// into &lt;install dir&gt;\Add-ons\&lt;Company&gt;\&lt;Name&gt;, asking before it replaces an installed
    /// copy. Exit code 0 when installed, 1 when a step fails, 2 when the upgrade is declined.
    /// </summary>
    class Program
    {
        private const int ExitInstalled = 0;
        private const int ExitFailed = 1;
        private const int ExitDeclined = 2;

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                return Fail("Usage: SimpleTapInstaller <package.staddon>");
            }
            DirectoryInfo tempDir = null;
            try
            {
                return Install(new Package(args[0]), ref tempDir);
            }
            finally
            {
                if (tempDir != null && tempDir.Exists)
                {
                    tempDir.Delete(true);
                }
            }
        }

        /// <summary>
        /// Runs the package's steps in their order; tempDir receives the folder the package is
        /// extracted into.
        /// </summary>
        private static int Install(Package package, ref DirectoryInfo tempDir)
        {
            if (!package.packageFileExists())
            {
                return Fail("Package file not found: " + package.PackagePath);
            }
            if (!package.ConfirmInstall())
            {
                return Fail("The package's signature could not be checked.");
            }
            if (!package.extractContents(ref tempDir))
            {
                return Fail("The package could not be extracted: it must be signed and hold a manifest (*.xml).");
            }
            if (!package.deserialize())
            {
                return Fail("The package's manifest is invalid: it must name the add-on and its company.");
            }
            Console.WriteLine("{0} requires SimpleTap {1}", package.xmlData.Name, package.RequiredSimpleTapVersion);

            bool proceed = false;
            bool upgrade = false;
            if (!package.checkForUpgrade(ref proceed, ref upgrade))
            {
                return Fail("The add-on's install folder could not be checked.");
            }
            if (!proceed)
            {
                Console.WriteLine("Upgrade declined; the installed add-on is unchanged.");
                return ExitDeclined;
            }

            string addonPath = Path.Combine(GetInstallDir(), "Add-ons",
                NormalizePathComponent(package.xmlData.Author.Company), NormalizePathComponent(package.xmlData.Name));
            try
            {
                if (Directory.Exists(addonPath))
                {
                    Directory.Delete(addonPath, true);
                }
                CopyDirectory(tempDir, addonPath);
            }
            catch (Exception ex)
            {
                return Fail("The add-on could not be installed: " + ex.Message);
            }
            Console.WriteLine("{0} {1} into {2}", upgrade ? "Upgraded" : "Installed", package.xmlData.Name, addonPath);
            return ExitInstalled;
        }

        private static void CopyDirectory(DirectoryInfo source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (FileInfo file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(target, file.Name));
            }
            foreach (DirectoryInfo folder in source.GetDirectories())
            {
                CopyDirectory(folder, Path.Combine(target, folder.Name));
            }
        }

        private static int Fail(string message)
        {
            Console.Error.WriteLine(message);
            return ExitFailed;
        }

        /// <summary>
        /// A manifest field made safe as one folder name: characters a file name can't hold, and
        /// both path separators, become '_'; surrounding spaces and dots are dropped, so "." and
        /// ".." become empty.
        /// </summary>
        public static string NormalizePathComponent(string component)
        {
            if (String.IsNullOrEmpty(component))
            {
                return component;
            }
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/' }).ToArray();
            return new string(component.Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim().Trim('.');
        }

        /// <summary>
        /// SimpleTap's install folder: the folder the installer runs from.
        /// </summary>
        public static string GetInstallDir()
        {
            return Path.GetDirectoryName(typeof(Program).Assembly.Location);
        }

        /// <summary>
        /// Shows the installed and the incoming version and asks on the console whether to replace
        /// the installed add-on; an answer starting with y proceeds.
        /// </summary>
        public static bool ConfirmUpgrade(SimpleTapXmlPackage installed, SimpleTapXmlPackage incoming)
        {
            Console.WriteLine("{0} version {1} is installed; this package holds version {2}.",
                installed.Name, installed.Version, incoming.Version);
            Console.Write("Replace it? [y/N] ");
            string answer = Console.ReadLine();
            return answer != null && answer.Trim().StartsWith("y", StringComparison.OrdinalIgnoreCase);
        }
    }
}
