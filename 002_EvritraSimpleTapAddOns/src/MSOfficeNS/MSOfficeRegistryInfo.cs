/*
 * Finds the newest office install recorded under HKLM, checking both Software\Microsoft and
 * Software\Wow6432Node\Microsoft, and turns it into a list of launchable applications.
 * IsAppInstalled is the only entry point. It clears the shared list and calls
 * FindHighestMSOfficeVersion to choose a root, a version and an install type. It then runs either
 * the standard scan or the click-to-run scan. RegistryScanWrapper calls take no key handle, so
 * each read acts on the key opened last, and the opens, reads and closes are interleaved for that
 * reason. All state is static, so each call replaces what the previous call found.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Text;
using Evritra.TVT.Core.Logging;


namespace Evritra.SimpleTapAddOns.MSOfficeNS
{
    /// <summary>
    /// class to scan and fetch microsoft office information
    /// </summary>
    internal class MSOfficeRegistryInfo
    {
        #region Constants

        /// <summary>
        /// Both roots are checked in this order. The root that wins becomes m_microsoftRootKeyPath,
        /// so later paths such as SoftGrid hang off that same root.
        /// </summary>
        private const string msOfficePath1 = @"Software\Microsoft";
        private const string msOfficePath2 = @"Software\Wow6432Node\Microsoft";
        private const string functionEntry = "Entering function..";
        private const string latestMSOfficeVersion = "FindHighestMSOfficeVersion";
        private const string msOfficeDirectory = @"\Office";
        private const string pathNotFound = "keypath: {0} not found!";
        private const string pathNameNotFound = "keypath: {0} Path name not found!";
        private const string versionKeysFoundAt = "Version keys found under: ";
        private const string checkingKeyPath = "checking keypath: {0} ver:{1}";
        private const string backslashChar = "\\";
        private const string installRootPath = @"\Common\InstallRoot\";
        private const string installRootDirectory = @"\InstallRoot\";
        /// <summary>
        /// This format turns a version into a key name with one decimal place, always in the
        /// invariant culture, so a major version of 15 becomes "15.0" and never "15,0".
        /// </summary>
        private const string versionKeyFormat = "F1";
        private const string path = "Path";
        /// <summary>
        /// This text is passed to GetData as the fallback and compared with the result to tell a
        /// missing value from a present one, so a real value with exactly this text also counts as
        /// missing.
        /// </summary>
        private const string noValue = "No Value";
        private const string virtualDirectory = @"\Virtual";
        private const string pathFound = "Valid install found keypath: {0} ver:{1}";
        private const string scanForClickToRunInstall = "ScanForClickToRunInstall";
        private const string virtualDirectoryPath = @"\Common\InstallRoot\Virtual";
        private const string cvhDirectory= @"\CVH";
        private const string powerPoint = "PowerPoint";
        private const string word = "Word";
        private const string outlook = "Outlook";
        private const string excel = "Excel";
        private const string oneNote = "OneNote";
        private const string access = "Access";
        private const string publisher = "Publisher";
        /// <summary>
        /// These suffixes name the per-application keys under CVH. Each of those keys holds a value
        /// named after the application whose text is the launch command.
        /// </summary>
        private const string runPowerpoint = @"\Click2runPowerpoint";
        private const string runWord = @"\Click2runWord";
        private const string runOutlook = @"\Click2runOutlook";
        private const string runExcel = @"\Click2runExcel";
        private const string runOneNote = @"\Click2runOneNote";
        private const string runAccess = @"\Click2runAccess";
        private const string runPublisher = @"\Click2runPublisher";
        private const string emptyString = "";
        private const string displayName = "DisplayName";
        private const string softGridDirectory = @"\SoftGrid";
        private const string applicationsDirectoryPath = @"\Client\Applications\";
        private const string icon = "Icon";
        private const string scanForStandardInstall = "ScanForStandardInstall";
        private const string configDirectoryPath = @"\Common\Config";
        private const string registrationDirectory = @"\Registration";
        /// <summary>
        /// Appended to an application name, this forms the registration value to read, for example
        /// Word gives WordNameVersion.
        /// </summary>
        private const string nameVersion = "NameVersion";
        private const string nameNotFoundInPath = "Name {0} not found in Path {1} NOT found!";
        private const string populatingScanInfoListkeypath = "Populating ScanInfoList keypath: {0}";
        /// <summary>
        /// Executable names are appended directly to each application's InstallRoot Path to form
        /// both its launch path and its icon path.
        /// </summary>
        private const string winwordExe = "Winword.exe";
        private const string wordDirectory = @"\Word";
        private const string powerPointExe = "Powerpnt.exe";
        private const string powerPointDirectory = @"\PowerPoint";
        private const string outlookExe = "OUTLOOK.exe";
        private const string outlookDirectory = @"\Outlook";
        private const string excelExe = "excel.exe";
        private const string excelDirectory = @"\Excel";
        private const string oneNoteExe = "OneNote.exe";
        private const string oneNoteDirectory = @"\OneNote";
        private const string accessExe = "MSACCESS.exe";
        private const string accessDirectory = @"\Access";
        private const string publisherExe = "MSPUB.exe";
        private const string publisherDirectory = @"\Publisher";
        private const string AddEntryToScanInfoListLaunchpath = "Adding entry to ScanInfoList launchpath: {0}";
        private const string singleSpaceString = " ";        
        /// <summary>
        /// Used both to split raw display names into tokens and to replace a trailing nul
        /// character.
        /// </summary>
        private const char singleSpaceCharacter =  ' ';

        // registry constants for extended labels
        private const string wordLabel = "word_label";
        private const string powerpointLabel = "powerpoint_label";
        private const string outlookLabel = "outlook_label";
        private const string excelLabel = "excel_label";
        private const string onenoteLabel = "onenote_label";
        private const string accessLabel = "access_label";
        private const string publisherLabel = "publisher_label";

        #endregion

        #region Member variables

        /// <summary>
        /// The chosen version's layout picks which scan runs. Each scan then sets it again: to its
        /// own type when it adds entries, or to NONE when it adds none.
        /// </summary>
        static InstallTypes m_installType = InstallTypes.NONE;
        /// <summary>
        /// Holds whichever of the two root paths held the chosen version, or an empty string when
        /// no version qualified.
        /// </summary>
        static string m_microsoftRootKeyPath;
        /// <summary>
        /// Holds the chosen version as key-name text, such as "14.0".
        /// </summary>
        static string m_validVersion;
        /// <summary>
        /// The applications searched for. Their order sets the order of entries in ScanInfoList and
        /// decides which application's key the click-to-run scan uses to collect display names.
        /// </summary>
        static string[] m_appArray;
        /// <summary>
        /// The caller's label dictionary. IsAppInstalled must assign it before GetExtDisplayName
        /// runs, because the lookups there call ContainsKey on it.
        /// </summary>
        static StringDictionary m_extLabels;
        /// <summary>
        /// One list instance lives for the whole process. ScanInfoList returns this same object, so
        /// a reference a caller holds is emptied and refilled by the next IsAppInstalled.
        /// </summary>
        static private List<RegistryScanInfo> m_scanInfoList = new List<RegistryScanInfo>();
        /// <summary>
        /// The install-root suffix under the version key, saved together with the chosen version
        /// and used by ScanForStandardInstall to find the suite's Path.
        /// </summary>
        static string m_installpath;

        #endregion

        #region Private Methods

        /// <summary>
        /// Router for finding apps. Output is the m_scanInfoList. 
        /// This method will clear m_scanInfoList. Call this to refresh.
        /// </summary>
        /// <param name="extLabels"></param>
        /// <returns></returns>
        public static bool IsAppInstalled(StringDictionary extLabels)
        {
            // Clearing first means a failed search leaves an empty list rather than the previous
            // results.
            ScanInfoList.Clear();
            m_appArray = new string[7] { powerPoint, word, outlook, excel, oneNote, access, publisher };
            m_extLabels = extLabels;

            // A version qualifies only if it has an install root. The type recorded for it picks
            // the scan, and any other type falls through to return false.
            if (FindHighestMSOfficeVersion())
            {
                switch (m_installType)
                {
                    case InstallTypes.STANDARD:
                        {
                            if (ScanForStandardInstall())
                            {
                                return true;
                            }
                            break;
                        }
                    case InstallTypes.CLICK_TO_RUN:
                        {
                            if (ScanForClickToRunInstall())
                            {
                                return true;
                            }
                            break;
                        }
                }
            }

            return false;
        }

        /// <summary>
        /// Iterates through ms office registry keys, creates a index of all install types and versions.
        /// Sets the sheared properties of this class.
        /// </summary>
        /// <returns></returns>
        private static bool FindHighestMSOfficeVersion()
        {
              // Roots are visited in order, and a later root may replace the result of an earlier
              // one.
              string[] officePaths = new string[2] { msOfficePath1, msOfficePath2 };
              List<double> valueList;
              double highestVersion = 0;
              bool returnVal = false;
              string highestVersionRoot = string.Empty;
              string validVersionString = string.Empty;
              InstallTypes installType = InstallTypes.NONE;
              foreach (string officePath in officePaths)
              {
                  string microsoftOfficeKeyPath = officePath + msOfficeDirectory;

                  if (!RegistryScanWrapper.OpenSubKey(RootKeys.HLM, microsoftOfficeKeyPath))
                  {
                      m_validVersion = string.Empty;
                      m_microsoftRootKeyPath = string.Empty;
                      continue;
                  }
                  // Returns the numeric version keys under Office. Below, each one is formatted
                  // back into its key name.
                  valueList = RegistryScanWrapper.GetSubKeyIntegerValues();
                  RegistryScanWrapper.CloseSubKey();

                  if (valueList.Count > 0)
                  {
                      foreach (double curMajorVersion in valueList)
                      {
                          // Example: 15 under Software\Microsoft gives
                          // Software\Microsoft\Office\15.0\Common\InstallRoot\.
                          string versionKeyPath = microsoftOfficeKeyPath + backslashChar + curMajorVersion.ToString(versionKeyFormat,CultureInfo.InvariantCulture)
                              + installRootPath;

                          if (RegistryScanWrapper.OpenSubKey(RootKeys.HLM, versionKeyPath))
                          {
                              // A Path value means a standard install. Without it, a Virtual
                              // subkey means a click-to-run install, and a version that has
                              // neither is skipped by the continue.
                              object data = RegistryScanWrapper.GetData(path, noValue);
                              string pathString = (string)data;
                              if (pathString.Equals(noValue))
                              {
                                  RegistryScanWrapper.CloseSubKey();
                                  versionKeyPath = versionKeyPath + virtualDirectory;
                                  if (!RegistryScanWrapper.OpenSubKey(RootKeys.HLM, versionKeyPath))
                                  {
                                      continue;
                                  }
                                  installType = InstallTypes.CLICK_TO_RUN;
                                  RegistryScanWrapper.CloseSubKey();
                              }
                              else
                              {
                                  installType = InstallTypes.STANDARD;
                              }
                              RegistryScanWrapper.CloseSubKey();
                              // The first qualifying version in a root's list ends the loop for
                              // that root. A later root replaces the earlier result if its version
                              // is equal or higher, so if both roots hold 14.0 the Wow6432Node
                              // root wins.
                              if (curMajorVersion >= highestVersion)
                              {
                                  highestVersionRoot = officePath;
                                  validVersionString = curMajorVersion.ToString(versionKeyFormat, CultureInfo.InvariantCulture);
                                  highestVersion = curMajorVersion;
                                  returnVal = true;
                                  m_installType = installType;
                                  // Only the standard layout's install-root suffix is saved. The
                                  // click-to-run scan builds its own paths from the root and the
                                  // version.
                                  m_installpath = installRootPath;
                                  break;

                              }
                          }
                      }
                  }
              }
              // Written even when nothing qualified, in which case both fields are empty and the
              // method returns false.
              m_microsoftRootKeyPath = highestVersionRoot;
              m_validVersion = validVersionString;
              return returnVal;
        }

        /// <summary>
        /// Scans click to run keypaths to find installs. Sets the ScanInfoList in this class.
        /// m_scapInfoList is a list of installs.
        /// </summary>
        /// <returns></returns>
        private static bool ScanForClickToRunInstall()
        {
            bool returnVal = false;
            string actualKeyPath = string.Empty;
            bool firstLoop = true;
            string virtualInstallPath = string.Empty;
            string launchPath = string.Empty;
            string keyPath = m_microsoftRootKeyPath + msOfficeDirectory;
            string verString = m_validVersion;
            List<string> rawDisplayNames = new List<string>();

            // The Virtual install root and the CVH key must both exist. If either is missing, the
            // scan ends before any application is looked at and the list stays empty.
            actualKeyPath = keyPath + "\\" + verString + virtualDirectoryPath;
            returnVal = RegistryScanWrapper.OpenSubKey(RootKeys.HLM, actualKeyPath);
            if (!returnVal)
            {
                return false;
            }
            RegistryScanWrapper.CloseSubKey();

            actualKeyPath = keyPath + "\\" + verString + cvhDirectory;
            // CVH is kept as the parent under which the display-name key, named by the first
            // application key's default value, is found.
            virtualInstallPath = actualKeyPath;
            returnVal = RegistryScanWrapper.OpenSubKey(RootKeys.HLM, actualKeyPath);
            if (!returnVal)
            {
                return false;
            }

            RegistryScanWrapper.CloseSubKey();

            foreach (string curApp in m_appArray)
            {
                actualKeyPath = keyPath + "\\" + verString + cvhDirectory;
                string name = curApp;
                string iconPath = string.Empty;


                // The default branch empties name, so an application without a Click2run key
                // never adds an entry.
                switch (curApp)
                {
                    case powerPoint:
                        actualKeyPath = actualKeyPath + runPowerpoint;
                        break;
                    case word:
                        actualKeyPath = actualKeyPath + runWord;
                        break;
                    case outlook:
                        actualKeyPath = actualKeyPath + runOutlook;
                        break;
                    case excel:
                        actualKeyPath = actualKeyPath + runExcel;
                        break;
                    case oneNote:
                        actualKeyPath = actualKeyPath + runOneNote;
                        break;
                    case access:
                        actualKeyPath = actualKeyPath + runAccess;
                        break;
                    case publisher:
                        actualKeyPath = actualKeyPath + runPublisher;
                        break;
                    default:
                        name = emptyString;
                        break;
                }
                returnVal = RegistryScanWrapper.OpenSubKey(RootKeys.HLM, actualKeyPath);
                // An application whose Click2run key does not open adds no entry, and the loop
                // moves on.
                if (returnVal && name.Length > 0)
                {
                    // The value is named after the application itself, for example a value called
                    // Excel under Click2runExcel, and its text is the launch command.
                    object data = RegistryScanWrapper.GetData(name, noValue);
                    launchPath = (string)data;

                    // Display names are collected only once, from the first application whose key
                    // opens, and every later application reuses that same list.
                    if (firstLoop)
                    {
                        firstLoop = false;
                        // An empty value name reads the key's default value, which names a subkey
                        // of CVH that groups the applications.
                        object dataDisplay = RegistryScanWrapper.GetData(emptyString, noValue);
                        RegistryScanWrapper.CloseSubKey();
                        if (!dataDisplay.Equals(noValue))
                        {
                            string keyname = (string)dataDisplay;
                            returnVal = RegistryScanWrapper.OpenSubKey(RootKeys.HLM, virtualInstallPath + backslashChar + keyname);
                            if (returnVal)
                            {
                                // The child names are read and the parent is closed before each
                                // child is opened, because only one key is open at a time.
                                string[] appKeys = RegistryScanWrapper.GetSubKeyNames();
                                RegistryScanWrapper.CloseSubKey();
                                foreach (string curKey in appKeys)
                                {
                                    returnVal = RegistryScanWrapper.OpenSubKey(RootKeys.HLM, virtualInstallPath + backslashChar + keyname + backslashChar + curKey);
                                    if (returnVal)
                                    {
                                        RegistryScanWrapper.GetData(emptyString, noValue);
                                        object data2 = RegistryScanWrapper.GetData(displayName, noValue);
                                       
                                        // A child without DisplayName contributes nothing. Those
                                        // that have one feed GetDisplayName for every application.
                                        if (!data2.Equals(noValue))
                                        {
                                            rawDisplayNames.Add((string)data2);
                                        }
                                        RegistryScanWrapper.CloseSubKey();
                                    }
                                }
                            }
                        }
                    } //end firstLoop
                    // regex
                    List<double> valueList = new List<double>();
                    string quotedTextRegex = "\".*?\"";
                    Regex rx = new Regex(quotedTextRegex);

                    // Split on double quote marks, but keep the contents.
                    string inputString = data.ToString();
                    // The lazy match takes each run of text between double quotes, and Trim
                    // removes the quotes. So a command "app.exe" /x "Key" gives app.exe at index 0
                    // and Key at index 1.
                    string[] processedValues = rx.Matches(inputString).OfType<Match>().Select(m => m.Value.Trim(new char[] { '\"' })).ToArray();

                    // The icon comes from the SoftGrid branch of the same root. The lookup is
                    // skipped when that key is missing or lists no numeric subkey, or when the
                    // command has no second quoted token.
                    returnVal = RegistryScanWrapper.OpenSubKey(RootKeys.HLM, m_microsoftRootKeyPath + softGridDirectory);
                    if (returnVal)
                    {
                        valueList = RegistryScanWrapper.GetSubKeyIntegerValues();
                    }
                    if (valueList.Count() > 0 && processedValues.Length > 1)
                    {
                        // The path is built from the first listed SoftGrid version and the second
                        // quoted token of the command. For example, 4.5 and Key give
                        // SoftGrid\4.5\Client\Applications\Key, whose Icon value is read.
                        string icoPath = m_microsoftRootKeyPath + "\\SoftGrid\\" + valueList[0].ToString(versionKeyFormat, CultureInfo.InvariantCulture) +
                            applicationsDirectoryPath + processedValues[1];

                        returnVal = RegistryScanWrapper.OpenSubKey(RootKeys.HLM, icoPath);
                        if (returnVal)
                        {
                            object dataIco = RegistryScanWrapper.GetData(icon, noValue);
                            // Without an Icon value, iconPath stays empty.
                            if (!dataIco.Equals(noValue))
                            {
                                iconPath = (string)dataIco;
                            }
                        }
                    }
                    RegistryScanInfo regScan = new RegistryScanInfo();
                    // LaunchPath keeps the whole command, including quotes and arguments, not just
                    // the executable.
                    regScan.LaunchPath = data.ToString();
                    regScan.Version = verString;
                    regScan.AppID = curApp;
                    regScan.IconPath = iconPath;
                    regScan.DisplayName = GetDisplayName(rawDisplayNames, curApp, InstallTypes.CLICK_TO_RUN);
                    ScanInfoList.Add(regScan);
                }

            } //end appArray foreach
            // The type is confirmed only when at least one entry was added. Otherwise it is reset
            // to NONE and the method reports failure.
            if (ScanInfoList.Count > 0)
            {
                m_installType = InstallTypes.CLICK_TO_RUN;
                returnVal = true;
            }
            else
            {
                m_installType = InstallTypes.NONE;
                returnVal = false;
            }
            return returnVal;
        }

        /// <summary>
        /// Scans Standard keypaths to find installs. Sets the ScanInfoList in this class. 
        /// m_scanInfoList is a list of installs.
        /// </summary>
        /// <returns></returns>
        private static bool ScanForStandardInstall()
        {
            bool returnVal = false;
            string actualKeyPath = string.Empty;
            List<string> rawDisplayNames = new List<string>();

            string keyPath = m_microsoftRootKeyPath + msOfficeDirectory;
            string verString = m_validVersion;
            string label = string.Empty;
            string rootPath = m_installpath;
            string exeName = string.Empty;
            string name = string.Empty;
            string installPath = string.Empty;

            // The chosen version's InstallRoot must carry a Path. Without it, no application is
            // looked for.
            actualKeyPath = keyPath + "\\" + verString + rootPath;
            returnVal = RegistryScanWrapper.OpenSubKey(RootKeys.HLM, actualKeyPath);
            if (!returnVal)
            {
                return false;
            }

            object data = RegistryScanWrapper.GetData(path, noValue);
            installPath = (string)data;

            if (installPath.Equals(noValue))
            {
                RegistryScanWrapper.CloseSubKey();
                return false;
            }

            RegistryScanWrapper.CloseSubKey();
            actualKeyPath = keyPath + "\\" + verString;
            // The subkeys of Common\Config name the registration entries. Only the first name
            // returned is used, and when there are none the scan ends.
            string versionKeyPath = actualKeyPath + configDirectoryPath;

            returnVal = RegistryScanWrapper.OpenSubKey(RootKeys.HLM, versionKeyPath);
            if (!returnVal)
            {
                return returnVal;
            }

            string[] apps = RegistryScanWrapper.GetSubKeyNames();
            RegistryScanWrapper.CloseSubKey();
            if (apps.Length == 0)
            {
                return false;
            }

            // Registration\<first name> holds one <App>NameVersion value per application. It stays
            // open while all seven are read and is closed after the loop.
            versionKeyPath = actualKeyPath + registrationDirectory + @"\" + apps[0];
            returnVal = RegistryScanWrapper.OpenSubKey(RootKeys.HLM, versionKeyPath);
            if (!returnVal)
            {
                return returnVal;
            }

            foreach (string curApp in m_appArray)
            {
                label = curApp + nameVersion;
                data = RegistryScanWrapper.GetData(label, noValue);

                // Each application adds exactly one raw name: either its NameVersion text, or its
                // bare name when the value is missing or of an unhandled kind. A bare name later
                // makes GetDisplayName fall back.
                if (data.Equals(noValue))
                {
                    rawDisplayNames.Add(curApp);
                }
                else
                {
                    // The value kind decides how to read the data: String is used as is, Binary is
                    // decoded, and ExpandString or any other kind is ignored.
                    Microsoft.Win32.RegistryValueKind rvk = RegistryScanWrapper.GetValueKind(label);
                    switch (rvk)
                    {
                        case RegistryValueKind.String:
                            name = (string)data;
                            break;
                        case RegistryValueKind.Binary:
                            {
                                byte[] raw = (byte[])data;
                                // Encoding.Unicode decodes UTF-16 little-endian, so a trailing
                                // two-byte zero becomes a '\0' character. GetDisplayName later
                                // replaces that character with a space.
                                name = Encoding.Unicode.GetString(raw);
                                name.TrimEnd(new char[0]);
                                break;
                            }
                        case RegistryValueKind.ExpandString:
                        default:
                            {
                                // not going to process expand string. will add to missed list
                                rawDisplayNames.Add(curApp);
                                continue;
                            }
                    }
                    rawDisplayNames.Add(name);
                }
            }
            RegistryScanWrapper.CloseSubKey();
            // Each application has its own key under the version, for example Word under 14.0. The
            // Path in that key's InstallRoot is the folder that holds its executable.
            foreach (string curApp in m_appArray)
            {
                switch (curApp)
                {
                    case word:
                        exeName = winwordExe;
                        versionKeyPath = actualKeyPath + wordDirectory;
                        break;
                    case powerPoint:
                        exeName = powerPointExe;
                        versionKeyPath = actualKeyPath + powerPointDirectory;
                        break;
                    case outlook:
                        exeName = outlookExe;
                        versionKeyPath = actualKeyPath + outlookDirectory;
                        break;
                    case excel:
                        exeName = excelExe;
                        versionKeyPath = actualKeyPath + excelDirectory;
                        break;
                    case oneNote:
                        exeName = oneNoteExe;
                        versionKeyPath = actualKeyPath + oneNoteDirectory;
                        break;
                    case access:
                        exeName = accessExe;
                        versionKeyPath = actualKeyPath + accessDirectory;
                        break;
                    case publisher:
                        exeName = publisherExe;
                        versionKeyPath = actualKeyPath + publisherDirectory;
                        break;
                }
                // Reopening the version key confirms it still exists before the application's own
                // key is tried.
                returnVal = RegistryScanWrapper.OpenSubKey(RootKeys.HLM, actualKeyPath);
                if (!returnVal)
                {
                    RegistryScanWrapper.CloseSubKey();
                    continue;
                }
                RegistryScanWrapper.CloseSubKey();
                // Example: Software\Microsoft\Office\14.0\Word\InstallRoot\ is opened to read
                // Word's Path.
                versionKeyPath = versionKeyPath + installRootDirectory;
                returnVal = RegistryScanWrapper.OpenSubKey(RootKeys.HLM, versionKeyPath);
                if (!returnVal)
                {
                    RegistryScanWrapper.CloseSubKey();
                    continue;
                }
                data = RegistryScanWrapper.GetData(path, noValue);
                rootPath = (string)data;
                // A missing Path skips only this application, and the scan continues with the next
                // one.
                if (rootPath.Equals(noValue))
                {
                    RegistryScanWrapper.CloseSubKey();
                    continue;
                }
                RegistryScanWrapper.CloseSubKey();
                RegistryScanInfo regScan = new RegistryScanInfo();
                // Path and executable name are joined with no separator added. The executable also
                // serves as the icon source.
                regScan.LaunchPath = rootPath + exeName;
                regScan.Version = verString;
                regScan.DisplayName = GetDisplayName(rawDisplayNames, curApp, InstallTypes.STANDARD);
                regScan.IconPath = rootPath + exeName;
                regScan.AppID = curApp;
                ScanInfoList.Add(regScan);
            }
            if (ScanInfoList.Count > 0)
            {
                m_installType = InstallTypes.STANDARD;
                returnVal = true;

            }
            else
            {
                m_installType = InstallTypes.NONE;
                returnVal = false;
            }
            return returnVal;
        }

        /// <summary>
        /// Scans rawDisplayNames list for corresponding displayname for the passed in appName and installType.
        /// </summary>
        /// <param name="rawDisplayNames"></param>
        /// <param name="appName"></param>
        /// <param name="installType"></param>
        /// <returns></returns>
        private static string GetDisplayName(List<string> rawDisplayNames, string appName, InstallTypes installType)
        {
            string displayString = string.Empty;

            // Both install types share one rule. Any other type returns an empty string.
            switch (installType)
            {
                case InstallTypes.STANDARD:
                case InstallTypes.CLICK_TO_RUN:
                    {          
                        // Takes the first raw name that contains appName (case-sensitive) and
                        // whose last space-separated token parses as an integer. For example,
                        // "Word 14\0" gives the token "14 " once the nul is replaced.
                        // Int32.TryParse accepts the trailing space and reads 14, so the result is
                        // Word's label, a space, and "14 ".
                        foreach (string curDisplay in rawDisplayNames)
                        {
                            if (curDisplay.Contains(appName))
                            {
                                string[] splitCur = curDisplay.Split(new char[] { singleSpaceCharacter });
                                if (splitCur.Length > 0)
                                {
                                    displayString = splitCur[splitCur.Length - 1];
                                    char[] displayCharArray = displayString.ToCharArray();
                                    if (displayCharArray.Length > 0)
                                    {
                                        // Only the last character is checked. A nul elsewhere in
                                        // the token is left alone and makes the parse fail.
                                        if (displayCharArray[displayCharArray.Length - 1] == '\0')
                                        {
                                            displayCharArray[displayCharArray.Length - 1] = singleSpaceCharacter;
                                        }

                                        displayString = new string(displayCharArray);
                                    }

                                    int result;
                                    bool success = Int32.TryParse(displayString, out result);
                                    if (success)
                                    {
                                        return GetExtDisplayName(appName) + " " + displayString;
                                    }
                                }
                            }
                        }
                    }
                    break;
            }

            // When nothing parses, the last token examined is returned. A bare fallback name such
            // as Word therefore comes back as Word, and the result is empty when no raw name
            // contained appName.
            return displayString;
        }

        
        /// <summary>
        /// Routes APP names into MixedName pairs to return proper displayname.
        /// </summary>
        /// <param name="appName"></param>
        /// <returns></returns>
        private static string GetExtDisplayName(string appName)
        {
            string displayText = string.Empty;
            // Each application maps to its *_label key in the caller's dictionary.
            // StringDictionary ignores case in keys.
            switch (appName)
            {
                case word:
                        if (m_extLabels.ContainsKey(wordLabel))
                        {
                            displayText = m_extLabels[wordLabel];
                        }
                    break;
                case powerPoint:
                        if (m_extLabels.ContainsKey(powerpointLabel))
                        {
                            displayText = m_extLabels[powerpointLabel];
                        }
                    break;
                case outlook:
                        if (m_extLabels.ContainsKey(outlookLabel))
                        {
                            displayText = m_extLabels[outlookLabel];
                        }
                    break;
                case excel:
                        if (m_extLabels.ContainsKey(excelLabel))
                        {
                            displayText = m_extLabels[excelLabel];
                        }
                    break;
                case oneNote:
                        if (m_extLabels.ContainsKey(onenoteLabel))
                        {
                            displayText = m_extLabels[onenoteLabel];
                        }
                    break;
                case access:
                        if (m_extLabels.ContainsKey(accessLabel))
                        {
                            displayText = m_extLabels[accessLabel];
                        }
                    break;
                case publisher:
                        if (m_extLabels.ContainsKey(publisherLabel))
                        {
                            displayText = m_extLabels[publisherLabel];
                        }
                    break;
            }
            // An absent or empty label, or a name outside the seven, falls back to the application
            // name itself.
            if (string.IsNullOrEmpty(displayText))
            {
                displayText = appName;
            }
            return displayText;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// True install type
        /// </summary>
        public static InstallTypes InstallType
        {
            get
            {
                // Set by the most recent scan: STANDARD or CLICK_TO_RUN when it added entries,
                // NONE when it added none.
                return m_installType;
            }
        }

        /// <summary>
        /// Index of apps installed,. 
        /// </summary>
        public static List<RegistryScanInfo> ScanInfoList
        {
            get
            {
                return m_scanInfoList;
            }
        }

        #endregion
    }
}
