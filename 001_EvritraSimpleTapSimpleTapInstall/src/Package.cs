/*
 * Wraps one add-on package file on disk and walks it through the install checks. The constructor
 * stores the path, ConfirmInstall runs the platform trust check on it, extractContents unzips it
 * into a fresh temporary directory and finds the manifest, deserialize loads that manifest, and
 * checkForUpgrade compares it with any manifest already in the install directory. The steps share
 * state through PackagePath, TemporaryManifestPath, xmlData and the Is* flags, and each later step
 * only proceeds when the earlier flags are set, so calls must follow that order. Every method
 * catches its own exceptions, logs them and reports failure through a false or null return instead
 * of throwing.
 */
using System;
using System.IO;

using Evritra.SimpleTap.AddonInfo;
using Evritra.SimpleTap.SimpleTapPackage;

namespace Evritra.SimpleTap.SimpleTapInstaller
{
    using Evritra.SimpleTapResources;

    /// <summary>
    /// Represents a .staddon package
    /// </summary>
    class Package
    {
        /// <summary>
        /// .staddon file extension
        /// </summary>
        const string ADDON_EXTENSION = ".staddon";

        /// <summary>
        /// Manifest file search string
        /// </summary>
        const string MANIFEST_FILE_SEARCH = "*.xml";
		
        /// <summary>
        ///     Path to temporary, extracted manifest file.
        /// </summary>
        public string TemporaryManifestPath { get; private set; }
        /// <summary>
        ///     Actual package path
        /// </summary>
        public string PackagePath { get; private set; }
        /// <summary>
        ///     the package manifest.xml data converted into an XmlPackageObject
        /// </summary>
        public SimpleTapXmlPackage xmlData { get; private set; }

        /// <summary>
        ///     true if the package has been unzipped.
        /// </summary>
        public bool IsExtracted { get; private set; }

        /// <summary>
        ///     true if the package .xml has been deserialized.
        /// </summary>
        public bool IsDeserialized { get; private set; }

        /// <summary>
        ///     Set to true if the .staddon signature is valid.
        /// </summary>
        public bool IsSignatureOk { get; private set; }

        /// <summary>
        ///     The version of SimpleTap required to install/run this addon
        /// </summary>
        public Version RequiredSimpleTapVersion
        {
            // Returns null until deserialize has assigned xmlData. It also reads xmlData when
            // deserialize found that object invalid, because xmlData is set before the validity
            // check there.
            get
            {
                Version version = null;

                if (null != xmlData)
                {
                    version = xmlData.ReqdVersion;
                }
                else
                {
                    // The log entry is tagged with the getter's own method name, as returned by
                    // methodName.
                    Evritra.TVT.Core.Logging.CLog.writeError("ActualPackage is null",
                    SimpleTapInstallerLogInfo.methodName());
                }

                return version;
            }
        }

        /// <summary>
        ///     Base constructor
        /// </summary>
        /// <param name="strPackagePath"> full path to .staddon file.</param>
        public Package(string strPackagePath)
        {
            // On a null or empty path nothing is assigned, so PackagePath stays null and each
            // later method logs and returns false. The flags start false either way, so the resets
            // below only restate the default.
            try
            {
                if (false == String.IsNullOrEmpty(strPackagePath))
                {
                    IsDeserialized = false;
                    IsExtracted = false;
                    xmlData = null;
                    PackagePath = strPackagePath;
                }
                else
                {
                    Evritra.TVT.Core.Logging.CLog.writeError("Package path is invalid",
                                                            SimpleTapInstallerLogInfo.methodName());
                }
            }
            catch (Exception ex)
            {
                Evritra.TVT.Core.Logging.CLog.writeException(
                    "Unhandled exception",
                    SimpleTapInstallerLogInfo.methodName(),
                    ex);
            }
        }

        /// <summary>
        ///     Checks to see if a file exists at PackagePath
        /// </summary>
        /// <returns>true if file exists.</returns>
        public bool packageFileExists()
        {
            // The result stays false on an unset path, a missing file or any exception from
            // File.Exists. This check sets no flag, and none of the other methods depend on it.
            bool bRetVal = false;
            try
            {
                if (false == String.IsNullOrEmpty(PackagePath))
                {
                    if (true == File.Exists(PackagePath))
                    {
                        bRetVal = true;
                    }
                    else
                    {
                        Evritra.TVT.Core.Logging.CLog.writeError("Package file does not exist: '" + PackagePath + "'",
                                                                SimpleTapInstallerLogInfo.methodName());
                    }
                }
                else
                {
                    Evritra.TVT.Core.Logging.CLog.writeError("Package path is invalid",
                                                            SimpleTapInstallerLogInfo.methodName());
                }

            }
            catch (Exception ex)
            {
                Evritra.TVT.Core.Logging.CLog.writeException(
                    "Unhandled exception",
                    SimpleTapInstallerLogInfo.methodName(),
                    ex);
            }

            return bRetVal;
        }

        /// <summary>
        ///     Verifies signature on package (.staddon file)
        /// </summary>
        /// <returns></returns>
        public bool ConfirmInstall()
        {
            // The return value only reports that the trust check was attempted. With a usable
            // PackagePath it becomes true whatever WinVerifyTrust answers, and the verdict itself
            // is kept in IsSignatureOk.
            Boolean bRetVal = false;

            try
            {
                if (false == String.IsNullOrEmpty(PackagePath))
                {
                    // Check WinVerifyTrust return value first.
                    int iHValue = NativeMethods.WinVerifyTrust(
                                    NativeMethods.INVALID_HANDLE_VALUE,
                                    new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}"),
                                    new NativeMethods.WINTRUST_DATA(PackagePath, true)
                                    );

                    // Only a zero result counts as a valid signature. Any other code leaves
                    // IsSignatureOk as it was, which is false unless an earlier call set it.
                    if (iHValue == 0)
                    {
                        IsSignatureOk = true;
                    }

                    bRetVal = true;
                }
                else
                {
                    Evritra.TVT.Core.Logging.CLog.writeError("Invalid package path",
                                                            SimpleTapInstallerLogInfo.methodName());
                }
            }
            catch (Exception ex)
            {
                Evritra.TVT.Core.Logging.CLog.writeException(
                    "Verifying package signature",
                    SimpleTapInstallerLogInfo.methodName(),
                    ex);
            }

            return bRetVal;
        }

        /// <summary>
        ///     Extracts Contents of .staddon into a temporary directory.
        /// </summary>
        /// <param name="tempDir"> DirectoryInfo object returned referencing temporary directory.</param>
        /// <returns>true if extract successful</returns>
        public bool extractContents(ref DirectoryInfo tempDir)
        {
            // Requires IsSignatureOk, so ConfirmInstall must have found a valid signature first.
            // On success, tempDir refers to the new directory and TemporaryManifestPath points at
            // the manifest that deserialize will read.
            Boolean bRetVal = false;

            try
            {
                if (IsSignatureOk)
                {
                    // GetTempFileName creates an empty file with a unique name. Deleting it frees
                    // that name, so the directory created below gets a unique path.
                    string strTempFile = System.IO.Path.GetTempFileName();
                    try
                    {
                        System.IO.File.Delete(strTempFile);
                    }
                    catch ( Exception ex )
                    {
                        // If the delete fails, the file still holds the name, CreateDirectory then
                        // throws, and the outer catch makes the method return false.
                        Evritra.TVT.Core.Logging.CLog.writeException(
                                "unhandled exception",
                                SimpleTapInstallerLogInfo.methodName(),
                                ex);
                    }

                    // tempDir is assigned before extraction, so the caller receives the directory
                    // even when extraction or the manifest search fails afterwards.
                    tempDir = System.IO.Directory.CreateDirectory(strTempFile);

                    // Extraction targets the same path the directory was created at. When
                    // Inflator.Extract returns false, nothing is logged here and the result stays
                    // false.
                    if (Inflator.Extract(PackagePath, strTempFile))
                    {
                        // Look for the manifest.xml file.
                        string strManifestPath = Package.getManifestPath(strTempFile);

                        // A null path from getManifestPath means no usable manifest was found.
                        // IsExtracted then stays false, which later blocks checkForUpgrade.
                        if (false == String.IsNullOrEmpty(strManifestPath))
                        {
                            TemporaryManifestPath = strManifestPath;
                            IsExtracted = true;
                            bRetVal = true;
                        }
                        else
                        {
                            Evritra.TVT.Core.Logging.CLog.writeError("Invalid manifest path",
                                                                    SimpleTapInstallerLogInfo.methodName());
                        }
                    }
                }
                else
                {
                    Evritra.TVT.Core.Logging.CLog.writeError("Signature invalid",
                                                            SimpleTapInstallerLogInfo.methodName());
                }
            }
            catch (Exception ex)
            {
                Evritra.TVT.Core.Logging.CLog.writeException(
                    "Unhandled exception",
                    SimpleTapInstallerLogInfo.methodName(),
                    ex);
            }

            return bRetVal;
        }


        /// <summary>
        ///     Returns path to Manifest file from a directory that package files have been extracted to.
        /// </summary>
        /// <param name="tempPath">path to directory that contains extracted manifest files. </param>
        /// <returns> path to manifest file.</returns>
        public static string getManifestPath(string tempPath)
        {
            // Searches only the top level of tempPath for files matching *.xml and takes the first
            // one. The order GetFiles returns is not guaranteed, so with several matches the
            // choice is arbitrary. Returns null on an empty path, when nothing matches, or on any
            // error. The method is used both on extracted packages and on installed add-on
            // directories.
            string strRet = null;

            try
            {
                if (false == String.IsNullOrEmpty(tempPath))
				{
                    string[] arrFiles = Directory.GetFiles(tempPath, MANIFEST_FILE_SEARCH);
					
                    if (0 != arrFiles.Length)
                    {
                        string strFile = arrFiles[0];

                        if (false == String.IsNullOrEmpty(strFile))
                        {
                            // GetFiles already returns paths prefixed with tempPath. When that
                            // prefix is rooted, Path.Combine returns strFile unchanged.
                            string strManifest = Path.Combine(tempPath, strFile);
                            if (File.Exists(strManifest))
                            {
                                strRet = strManifest;
                            }
                            else
                            {
                                Evritra.TVT.Core.Logging.CLog.writeError("Manifest file does not exist: '" + strManifest + "'",
                                                                        SimpleTapInstallerLogInfo.methodName());
                            }
                        }
                        else
                        {
                            Evritra.TVT.Core.Logging.CLog.writeError("Invalid manifest filename",
                                                                    SimpleTapInstallerLogInfo.methodName());
                        }


                        // The warning is logged after the first match has already been chosen, and
                        // it does not change the result.
                        if (arrFiles.Length > 1)
                        {
                            Evritra.TVT.Core.Logging.CLog.writeWarning("More than 1 manifest file found in '" + tempPath + "'",
                                                                      SimpleTapInstallerLogInfo.methodName());
                        }
                    }
                    else
                    {
                        Evritra.TVT.Core.Logging.CLog.writeError("No manifest file found in '" + tempPath + "'",
                                                                SimpleTapInstallerLogInfo.methodName());
                    }
                }
                else
                {
                    Evritra.TVT.Core.Logging.CLog.writeError("tempPath is invalid",
                                                            SimpleTapInstallerLogInfo.methodName());
                }
            }
            catch (Exception ex)
            {
                Evritra.TVT.Core.Logging.CLog.writeException(
                    "Unhandled exception",
                    SimpleTapInstallerLogInfo.methodName(),
                    ex);
            }

            return strRet;
        }

        /// <summary>
        ///     Deserialize (from the extracted package files) the .staddon manifest.xml
        /// </summary>
        /// <returns> true if deserialization successful.</returns>
        public bool deserialize()
        {
            // Reads TemporaryManifestPath, so extractContents must succeed first. xmlData is
            // replaced before validation, so after an invalid manifest it holds that object while
            // IsDeserialized stays false. An exception from the constructor leaves the previous
            // xmlData in place.
            Boolean bRetVal = false;

            try
            {
                xmlData = new SimpleTapXmlPackage(TemporaryManifestPath);

                if (true == xmlData.isValid())
                {
                    bRetVal = true;
                    IsDeserialized = true;
                }
            }
            catch (Exception ex)
            {
                Evritra.TVT.Core.Logging.CLog.writeException(
                    "Unhandled exception",
                    SimpleTapInstallerLogInfo.methodName(),
                    ex);
            }

            return bRetVal;
        }



        /// <summary>
        ///     Determine if package replaces an already installed package.
        /// </summary>
        /// <param name="bProceedWithInstall"> true if install is to proceed (is not an upgrade or user has opted to continue)</param>
        /// <param name="bIsUpgrade"> true if this package is an upgrade to an already installed package.</param>
        /// <returns> true if call to check for upgrade succeeded, else false. </returns>
        public bool checkForUpgrade(ref Boolean bProceedWithInstall, ref Boolean bIsUpgrade)
        {
            // The outputs are reset first. Every path except the upgrade branch therefore leaves
            // bProceedWithInstall true and bIsUpgrade false. The return value only says whether
            // the check completed, not whether the package is an upgrade.
            Boolean bRetVal = false;

            // default to true at this point, don't cancel the install.
            bProceedWithInstall = true;
            bIsUpgrade = false;

            try
            {
                // make sure package extracted/signed/deserialized ...
                if (IsSignatureOk
                    && IsExtracted
                    && IsDeserialized
                   )
                {
                    if ((null != xmlData) && (true == xmlData.isValid()))
                    {
                        // Company and name become path components of the add-on directory, and
                        // both must be non-empty after normalization or the check fails.
                        String strCompany = Program.NormalizePathComponent(xmlData.Author.Company);
                        String strName = Program.NormalizePathComponent(xmlData.Name);

                        if (false == String.IsNullOrEmpty(strCompany)
                            && false == String.IsNullOrEmpty(strName)
                           )
                        {
                            String strInstallDir = Program.GetInstallDir();
                            if (false == String.IsNullOrEmpty(strInstallDir))
                            {
                                String strInstallBase = Path.Combine(strInstallDir, "Add-ons");
                                // Example: install dir C:\App, company Co and name Pad give
                                // C:\App\Add-ons\Co\Pad.
                                String strAddonPath = Path.Combine(strInstallBase, Path.Combine(strCompany, strName));

                                if (Directory.Exists(strAddonPath))
                                {
                                    // existing dir, check for upgrade.
                                    String strManifestFile = Package.getManifestPath(strAddonPath);

                                    if (false == String.IsNullOrEmpty(strManifestFile))
                                    {
                                        SimpleTapXmlPackage xmlExisting = new SimpleTapXmlPackage(strManifestFile);

                                        if (true == xmlExisting.isValid())
                                        {
                                            bIsUpgrade = true;
                                            // Only here can bProceedWithInstall become false. It
                                            // takes Program.ConfirmUpgrade's answer, which is
                                            // given the installed manifest first and the new one
                                            // second.
                                            bProceedWithInstall = Program.ConfirmUpgrade(xmlExisting, xmlData);
                                            bRetVal = true;
                                        }
                                        else
                                        {
                                            // An existing directory with an invalid manifest makes
                                            // the check fail, while bIsUpgrade stays false and
                                            // bProceedWithInstall stays true.
                                            Evritra.TVT.Core.Logging.CLog.writeError("Invalid package at " + strManifestFile,
                                                                                    SimpleTapInstallerLogInfo.methodName());
                                        }
                                    }
                                    else
                                    {
                                        // A directory with no manifest at all is not treated as an
                                        // upgrade, and the check succeeds.
                                        bRetVal = true;
                                    }
                                }
                                else
                                {
                                    // new package, no need to check for upgrade.
                                    bRetVal = true;
                                }
                            }
                            else
                            {
                                Evritra.TVT.Core.Logging.CLog.writeError("Invalid install path",
                                                                        SimpleTapInstallerLogInfo.methodName());
                            }
                        }
                        else
                        {
                            Evritra.TVT.Core.Logging.CLog.writeError("Invalid author/name",
                                                                    SimpleTapInstallerLogInfo.methodName());
                        }
                    }
                    else
                    {
                        Evritra.TVT.Core.Logging.CLog.writeError("Invalid xml data",
                                                                SimpleTapInstallerLogInfo.methodName());
                    }
                }
                else
                {
                    // Reached when any of ConfirmInstall's signature verdict, extractContents or
                    // deserialize has not succeeded.
                    Evritra.TVT.Core.Logging.CLog.writeError("Error attempting to check for upgrade before " +
                                                            "checking signature, extracting, and deserializing",
                                                            SimpleTapInstallerLogInfo.methodName());
                }
            }
            catch (Exception ex)
            {
                Evritra.TVT.Core.Logging.CLog.writeException(
                    "Unhandled exception",
                    SimpleTapInstallerLogInfo.methodName(),
                    ex);
            }

            return bRetVal;
        }
    }
}
