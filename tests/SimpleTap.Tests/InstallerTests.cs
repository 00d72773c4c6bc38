/*
 * Builds .staddon zip packages in a folder private to each test instance and runs the installer's
 * Program.Main on them, with console input scripted and console output captured, then checks the
 * exit code, the installed files and the printed text. The tile-event tests call LogTileEvent
 * directly and parse the last matching line of the feedback log in the temp folder. Dispose
 * removes the work folder and the company folder under the install directory, so no installed copy
 * carries over into the next test. The upgrade test relies on the order install, decline, accept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Evritra.SimpleTap.AddonInfo;
using Evritra.SimpleTap.SimpleTapInstaller;
using Xunit;

namespace SimpleTap.Tests
{
    /// <summary>
    /// The add-on installer, run through Program.Main on packages each test builds, and the
    /// tile-usage event it reports to the feedback service.
    /// </summary>
    public class InstallerTests : IDisposable
    {
        /// <summary>
        /// Used both as the manifest's company and as the folder name under Add-ons, so Dispose
        /// deletes everything installed under this name; it must not match a real add-on's company.
        /// </summary>
        private const string Company = "InstallerTests";
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so each test instance gets its own
        /// folder.
        /// </summary>
        private readonly string m_work = Path.Combine(Path.GetTempPath(), "InstallerTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Expected install location: install dir, then Add-ons, then the manifest's company, then
        /// its Name ("Weather").
        /// </summary>
        private readonly string m_addonPath = Path.Combine(Program.GetInstallDir(), "Add-ons", Company, "Weather");

        public InstallerTests()
        {
            Directory.CreateDirectory(m_work);
        }

        public void Dispose()
        {
            Directory.Delete(m_work, true);
            // The parent of m_addonPath is the company folder. Removing it rather than only the
            // add-on folder also clears anything else installed under this company.
            string companyPath = Path.GetDirectoryName(m_addonPath);
            // A test whose install failed leaves no company folder, so deletion is skipped rather
            // than allowed to throw.
            if (Directory.Exists(companyPath))
            {
                Directory.Delete(companyPath, true);
            }
        }

        /// <summary>A .staddon (zip) holding the manifest, when given, and CylaTo.dll with the given content.</summary>
        private string BuildPackage(string manifest, string content)
        {
            // Each package gets a fresh file name, so a test that builds several packages (the
            // upgrade test builds three) never overwrites one it has already built.
            string path = Path.Combine(m_work, Guid.NewGuid().ToString("N") + ".staddon");
            // The path is returned only after the using block ends, because disposing the archive
            // writes the zip's central directory; before that the file is not a readable zip.
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // A null manifest gives a package with no manifest.xml at all, which is the "no
                // manifest" failure case.
                if (manifest != null)
                {
                    Add(zip, "manifest.xml", manifest);
                }
                Add(zip, "CylaTo.dll", content);
            }
            return path;
        }

        private static void Add(ZipArchive zip, string name, string text)
        {
            // Disposing the writer closes the entry stream. In Create mode a ZipArchive allows
            // only one open entry, so the next CreateEntry needs this one closed.
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open()))
            {
                writer.Write(text);
            }
        }

        /// <summary>
        /// The version and company are pasted in unescaped. Every package requires SimpleTap 2.0,
        /// which the first test looks for in the output. An empty company yields an empty Company
        /// element, the "no company" case.
        /// </summary>
        private static string Manifest(string company, string version)
        {
            return "<Package><Name>Weather</Name><Version>" + version + "</Version><ReqdVersion>2.0</ReqdVersion>"
                + "<Author><Company>" + company + "</Company></Author></Package>";
        }

        /// <summary>
        /// Swaps the process-wide console for the call: the answer string is what the installer
        /// reads from stdin ("n\n" or "y\n" at the upgrade prompt), and everything printed lands in
        /// output. The finally block restores both streams even if Main throws.
        /// </summary>
        private static int Run(string package, string answer, StringBuilder output)
        {
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            Console.SetIn(new StringReader(answer));
            Console.SetOut(new StringWriter(output));
            try
            {
                return Program.Main(new[] { package });
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
        }

        [Fact]
        public void PackageInstallsIntoAddOnsCompanyName()
        {
            StringBuilder output = new StringBuilder();

            // The empty answer works because a first install asks nothing; exit code 0 means
            // success.
            Assert.Equal(0, Run(BuildPackage(Manifest(Company, "1.0"), "first"), "", output));

            Assert.Equal("first", File.ReadAllText(Path.Combine(m_addonPath, "CylaTo.dll")));
            Assert.True(File.Exists(Path.Combine(m_addonPath, "manifest.xml")));
            Assert.Contains("requires SimpleTap 2.0", output.ToString());
        }

        [Fact]
        public void UpgradeAsksAndNoLeavesTheInstalledCopy()
        {
            Assert.Equal(0, Run(BuildPackage(Manifest(Company, "1.0"), "first"), "", new StringBuilder()));
            StringBuilder output = new StringBuilder();

            // Declining the upgrade prompt gives exit code 2, distinct from the failure code 1.
            Assert.Equal(2, Run(BuildPackage(Manifest(Company, "2.0"), "second"), "n\n", output));

            Assert.Contains("version 1.0 is installed; this package holds version 2.0", output.ToString());
            Assert.Equal("first", File.ReadAllText(Path.Combine(m_addonPath, "CylaTo.dll")));
            // The same 2.0 package, now answered "y", replaces the installed file content.
            Assert.Equal(0, Run(BuildPackage(Manifest(Company, "2.0"), "second"), "y\n", new StringBuilder()));
            Assert.Equal("second", File.ReadAllText(Path.Combine(m_addonPath, "CylaTo.dll")));
        }

        [Theory]
        [InlineData("missing file")]
        [InlineData("no manifest")]
        [InlineData("no company")]
        public void FailingStepStopsWithNonZeroExit(string fault)
        {
            // "missing file" points at a path in the work folder that is never created; the other
            // two cases build a package without a manifest or with an empty company.
            string package = fault == "missing file" ? Path.Combine(m_work, "absent.staddon")
                : BuildPackage(fault == "no manifest" ? null : Manifest("", "1.0"), "content");

            Assert.Equal(1, Run(package, "", new StringBuilder()));

            // Every failure case must exit with 1 and leave no company folder behind.
            Assert.False(Directory.Exists(Path.Combine(Program.GetInstallDir(), "Add-ons", Company)));
        }

        /// <summary>
        /// Reads the whole log and takes the last line containing the tab-bounded eVar2 field for
        /// this tile. The first two tab-separated fields are skipped, and each remaining field is
        /// split at its first '=' only, so a value may contain '='. Last throws if no line matches,
        /// and ToDictionary throws on a repeated key.
        /// </summary>
        private static Dictionary<string, string> LoggedEvent(string tileName)
        {
            string line = File.ReadAllLines(Path.Combine(Path.GetTempPath(), "CustomerFeedback.log"))
                .Last(l => l.Contains("\teVar2=" + tileName + "\t"));
            return line.Split('\t').Skip(2).Select(f => f.Split(new[] { '=' }, 2)).ToDictionary(f => f[0], f => f[1]);
        }

        [Fact]
        public void TileEventRecordsFieldsComputedFromTheTile()
        {
            // The GUID suffix makes the tile name unique, so the last matching line comes from
            // this call even if the log holds lines from earlier runs.
            string tileName = "Weather" + Guid.NewGuid().ToString("N");
            TileInfo tile = new TileInfo { Company = "GarroTo", TileName = tileName, TileVersion = new Version(1, 2, 3, 4), Workspace = 2 };

            SimpleTapInstallerDataCollection.LogTileEvent(tile, "Launch");

            Dictionary<string, string> fields = LoggedEvent(tileName);
            // The expected values are traced from the tile: prop1 is company/name, an ordinary
            // company gives prop3 "vendor", eVar4 is the four-part version, Workspace 2 is logged
            // as eVar22 "3", and the action "Launch" becomes "launch".
            Assert.Equal("GarroTo/" + tileName, fields["prop1"]);
            Assert.Equal("vendor", fields["prop3"]);
            Assert.Equal("1.2.3.4", fields["eVar4"]);
            Assert.Equal("3", fields["eVar22"]);
            Assert.Equal("launch", fields["events"]);
            Assert.Equal("REPORT_SUITE_ID_PROD", fields["reportSuiteID"]);
        }

        [Fact]
        public void TileEventOfAUserTileRecordsUser()
        {
            string tileName = "Note" + Guid.NewGuid().ToString("N");

            // The company "$user" marks a user tile. TileVersion is left unset, and the test
            // expects it to be logged as "not applicable".
            SimpleTapInstallerDataCollection.LogTileEvent(new TileInfo { Company = "$user", TileName = tileName }, "Launch");

            Dictionary<string, string> fields = LoggedEvent(tileName);
            Assert.Equal("user", fields["prop3"]);
            Assert.Equal("not applicable", fields["eVar4"]);
        }
    }
}
