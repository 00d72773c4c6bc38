/*
 * Writes office-suite install layouts under HKLM\Software\Microsoft\Office (versions 90.0 and
 * 91.0, plus a SoftGrid 90.5 key), calls IsAppInstalled with a label dictionary, and then reads
 * the static InstallType and ScanInfoList. Those results are static, so each test reads them right
 * after its own scan. Dispose deletes every key the tests create. The no-install test expects an
 * empty list after other tests have filled it, which requires each scan to reset the list.
 */
using System;
using System.Collections.Specialized;
using Evritra.SimpleTapAddOns.MSOfficeNS;
using Microsoft.Win32;
using Xunit;

namespace SimpleTap.Tests
{
    /// <summary>
    /// The office-suite tile's registry scan, on office installs each test writes under HKLM (Mono's
    /// registry files) and removes again. Versions 90.0 and 91.0 are the tests' own.
    /// </summary>
    public class MSOfficeRegistryInfoTests : IDisposable
    {
        private const string Office = @"Software\Microsoft\Office";
        private const string SoftGridVersion = @"Software\Microsoft\SoftGrid\90.5";

        public void Dispose()
        {
            foreach (string version in new[] { "90.0", "91.0" })
            {
                Registry.LocalMachine.DeleteSubKeyTree(Office + @"\" + version, false);
            }
            Registry.LocalMachine.DeleteSubKeyTree(SoftGridVersion, false);
        }

        /// <summary>
        /// The key path is relative to the Office root. CreateSubKey builds any missing parent
        /// keys, so one call sets up a whole branch.
        /// </summary>
        private static void SetValue(string key, string name, string value)
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(Office + @"\" + key))
            {
                k.SetValue(name, value);
            }
        }

        /// <summary>
        /// Only the word_label entry exists. The expected names show how labels are used: a
        /// labelled app's registered name "Microsoft Word 90" becomes "Word Processor 90", with the
        /// version kept, while an unlabelled app shows "Excel 90".
        /// </summary>
        private static StringDictionary Labels()
        {
            StringDictionary labels = new StringDictionary();
            labels.Add("word_label", "Word Processor");
            return labels;
        }

        [Fact]
        public void StandardInstallListsEachInstalledApplication()
        {
            // This is the standard layout: a common install root, a suite edition, registered
            // names under Registration\Suite, and an InstallRoot key per app.
            SetValue(@"90.0\Common\InstallRoot", "Path", @"C:\Office90\");
            SetValue(@"90.0\Common\Config\Suite", "Edition", "Pro");
            SetValue(@"90.0\Registration\Suite", "WordNameVersion", "Microsoft Word 90");
            SetValue(@"90.0\Registration\Suite", "ExcelNameVersion", "Microsoft Excel 90");
            SetValue(@"90.0\Word\InstallRoot", "Path", @"C:\Office90\");
            SetValue(@"90.0\Excel\InstallRoot", "Path", @"C:\Office90\");

            Assert.True(MSOfficeRegistryInfo.IsAppInstalled(Labels()));

            Assert.Equal(InstallTypes.STANDARD, MSOfficeRegistryInfo.InstallType);
            Assert.Equal(2, MSOfficeRegistryInfo.ScanInfoList.Count);
            RegistryScanInfo word = MSOfficeRegistryInfo.ScanInfoList[0];
            Assert.Equal("Word", word.AppID);
            // Launch and icon paths are the app's InstallRoot path with its executable name
            // appended, so the trailing backslash in the path matters.
            Assert.Equal(@"C:\Office90\Winword.exe", word.LaunchPath);
            Assert.Equal(@"C:\Office90\Winword.exe", word.IconPath);
            Assert.Equal("Word Processor 90", word.DisplayName);
            RegistryScanInfo excel = MSOfficeRegistryInfo.ScanInfoList[1];
            Assert.Equal(@"C:\Office90\excel.exe", excel.LaunchPath);
            Assert.Equal("Excel 90", excel.DisplayName);
        }

        [Fact]
        public void ClickToRunInstallKeepsTheQuotedCommand()
        {
            // The command holds two quoted tokens: the executable path and, as the later keys
            // show, the name of the app's subkey ("Word91").
            string command = "\"C:\\Office91\\WINWORD.EXE\" \"Word91\"";
            // The presence of Common\InstallRoot\Virtual is what marks the install as
            // click-to-run.
            SetValue(@"91.0\Common\InstallRoot\Virtual", "Present", "1");
            SetValue(@"91.0\CVH\Click2runWord", "Word", command);
            // The Click2runWord key's default value names the CVH subkey ("Apps") under which the
            // token "Word91" finds its DisplayName.
            SetValue(@"91.0\CVH\Click2runWord", "", "Apps");
            SetValue(@"91.0\CVH\Apps\Word91", "DisplayName", "Microsoft Word 91");

            Assert.True(MSOfficeRegistryInfo.IsAppInstalled(Labels()));

            Assert.Equal(InstallTypes.CLICK_TO_RUN, MSOfficeRegistryInfo.InstallType);
            RegistryScanInfo word = Assert.Single(MSOfficeRegistryInfo.ScanInfoList);
            // On a click-to-run install, LaunchPath is the whole command, quotes and argument
            // included.
            Assert.Equal(command, word.LaunchPath);
            Assert.Equal("Word Processor 91", word.DisplayName);
        }

        [Fact]
        public void ClickToRunCommandWithoutASecondQuotedTokenIsStillListed()
        {
            SetValue(@"91.0\Common\InstallRoot\Virtual", "Present", "1");
            // The command has only one quoted token, and a SoftGrid version key is present as
            // well. The app must still be listed, with an empty icon path.
            SetValue(@"91.0\CVH\Click2runWord", "Word", "\"C:\\Office91\\WINWORD.EXE\"");
            SetValue(@"91.0\CVH\Click2runWord", "", "Apps");
            SetValue(@"91.0\CVH\Apps\Word91", "DisplayName", "Microsoft Word 91");
            Registry.LocalMachine.CreateSubKey(SoftGridVersion).Close();

            Assert.True(MSOfficeRegistryInfo.IsAppInstalled(Labels()));

            RegistryScanInfo word = Assert.Single(MSOfficeRegistryInfo.ScanInfoList);
            Assert.Equal("Word Processor 91", word.DisplayName);
            Assert.Equal(string.Empty, word.IconPath);
        }

        [Fact]
        public void ConnectionCheckAnswersWhetherTheHostNameResolves()
        {
            bool resolves;
            try
            {
                // The expected answer comes from resolving the same host name directly, with a
                // SocketException counted as no resolution. The outcome therefore depends on the
                // network at run time, and both checks must agree.
                resolves = System.Net.Dns.GetHostEntry("www.google.com").AddressList.Length > 0;
            }
            catch (System.Net.Sockets.SocketException)
            {
                resolves = false;
            }

            Assert.Equal(resolves, InternetConnection.CheckConnection());
        }

        [Fact]
        public void NoInstallGivesFalseSoTheBuyPanelShows()
        {
            // With no office keys the scan gives false and an empty list, the case the test name
            // ties to showing the buy panel.
            Assert.False(MSOfficeRegistryInfo.IsAppInstalled(Labels()));
            Assert.Empty(MSOfficeRegistryInfo.ScanInfoList);
        }
    }
}
