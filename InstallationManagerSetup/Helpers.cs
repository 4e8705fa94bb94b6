/*
 * Decides which prerequisite packages a setup run still needs and installs them from a package
 * folder. That folder is the startup folder, or its parent when the startup folder has no
 * InstallationManager subfolder. Each Check method compares the version of a bundled installer
 * with one read from the registry or from runtime folders, and the matching Install method runs
 * that installer silently through ExecuteCommandEx or InternalMSIHelper. InstallIMRedists drives
 * the sequence: VC runtimes and .NET 8 first, exiting the process on failure, then CodeMeter, four
 * MSI packages and the main MSI, then config backup, temp file relocation and a history entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.GlobalLogging;
using torneTec.SetupGen.Helpers.SystemInfo;
using Tornetec.SetupGen.Logging;
using Microsoft.Win32;

namespace InstallationManagerSetup
{
    /// <summary>
    /// Some helper functions to install redistributables.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Check version of installed installation manager.
        /// </summary>
        /// <param name="grSetupsPath">Path of GR_Setups folder.</param>
        /// <returns>
        /// -1: Error reading required MSI properties.
        /// 0: No installation manager installation found.
        /// 1: Same version installed
        /// 2: Older version installed
        /// 3: Newer version installed
        /// </returns>
        public static int CheckForInstallationManager(string grSetupsPath)
        {
            // The result comes from comparing the ProductVersion stored inside the bundled MSI
            // with the installed version that InternalMSIHelper returns for that MSI's product
            // code. For example, MSI 2.1.0 against installed 2.0.5 makes CompareTo greater than
            // zero, so 2 (older version installed) is returned.
            int returnvalue = 0;

            // Read data from msi file of required version
            string msiFilePath = Path.Combine(grSetupsPath, "InstallationManager", "DSInstallationManager.msi");
            string msiProductCode = null;
            Version msiProductVersion = null;
            Version installedProductVersion = null;

            // When the MSI file is missing, neither property is read and msiProductCode stays
            // null, so a missing package also yields -1.
            if (File.Exists(msiFilePath))
            {
                // These reads sit outside any try block, so an exception from InternalMSIHelper or
                // a version string that Version cannot parse propagates to the caller instead of
                // producing -1.
                msiProductVersion = new Version(InternalMSIHelper.GetMsiProductVersionProperty(msiFilePath));
                msiProductCode = InternalMSIHelper.GetMsiProductCodeProperty(msiFilePath);
            }

            // Product found, read Version from registry
            if (msiProductCode != null)
            {
                // Any exception here, including an installed version string that Version cannot
                // parse, is taken as not installed and ends in return value 0.
                try
                {
                    installedProductVersion = new Version(InternalMSIHelper.GetInstalledProductVersion(msiProductCode));
                }
                catch
                {
                    // No installation found
                    installedProductVersion = null;
                }
            }


            // Check if some error occurs
            if (msiProductCode == null)
            {
                returnvalue = -1;
            }
            else if (installedProductVersion == null)
            {
                returnvalue = 0;
            }
            else if (msiProductVersion.CompareTo(installedProductVersion) == 0)
            {
                returnvalue = 1;
            }
            else if (msiProductVersion.CompareTo(installedProductVersion) > 0)
            {
                returnvalue = 2;
            }
            else if (msiProductVersion.CompareTo(installedProductVersion) < 0)
            {
                returnvalue = 3;
            }

            return returnvalue;
        }

        /// <summary>
        /// Check VC 14.x Redist 32 bit
        /// </summary>
        /// <param name="grSetupsPath">Path to GR_Setups folder.</param>
        /// <returns>true -> Install needed; false -> Installation not needed</returns>
        public static bool CheckVCRedist14_32(string grSetupsPath)
        {
            // The required version is the ProductVersion of the bundled VC_redist.x86.exe. The
            // installed version comes from the VisualStudio 14.0 runtime key, or from the
            // servicing key when the first read yields nothing. An install is reported only when
            // the required version is strictly greater than the installed one.
            bool InstallNeeded = false;

            // This read is outside the try blocks, so the bundled installer must exist and carry a
            // parsable ProductVersion; otherwise the exception reaches the caller, and
            // CheckDiskSpace and InstallIMRedists both call this method without a try.
            Version reqVCVersion = new Version(FileVersionInfo.GetVersionInfo(Path.Combine(grSetupsPath, "MSVCRedist14", "VC_redist.x86.exe")).ProductVersion);
            Version instVCVersion = new Version("0.0.0.0");
            int Major = 0;
            int Minor = 0;
            int Bld = 0;
            int Rbld = 0;

            RegistryKey MS_X86 = null;

            try
            {
                // Registry.LocalMachine follows the bitness of the running process, while the
                // fallback read below names the 32-bit view explicitly.
                MS_X86 = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\VisualStudio\\14.0\\VC\\Runtimes\\x86");

                if (MS_X86 != null)
                {
                    // The casts require DWORD values; a missing value or one of another type
                    // throws and lands in the catch.
                    Major = (int)MS_X86.GetValue("Major");
                    Minor = (int)MS_X86.GetValue("Minor");
                    Bld = (int)MS_X86.GetValue("Bld");
                    Rbld = (int)MS_X86.GetValue("Rbld");
                }

                instVCVersion = new Version(Major, Minor, Bld, Rbld);
            }
            catch
            {
                // Error. VC Redist 14.x 32bit installation required
                InstallNeeded = true;
            }
            finally
            {
                if (MS_X86 != null)
                {
                    MS_X86.Close();
                }
            }

            if (instVCVersion == new Version("0.0.0.0"))
            {
                InstallNeeded = false;

                try
                {
                    // The fallback takes the Version string from the servicing key in the 32-bit
                    // registry view.
                    MS_X86 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    MS_X86 = MS_X86.OpenSubKey(@"SOFTWARE\\Microsoft\\DevDiv\\vc\\Servicing\\14.0\\RuntimeMinimum");
                    if (MS_X86 != null)
                    {
                        instVCVersion = new Version(MS_X86.GetValue("Version").ToString());
                        reqVCVersion = new Version(reqVCVersion.Major, reqVCVersion.Minor, reqVCVersion.Build);
                    }
                }
                catch
                {
                    // Error. VC Redist 14.x 32bit installation required
                    InstallNeeded = true;
                }
                finally
                {
                    if (MS_X86 != null)
                    {
                        MS_X86.Close();
                    }
                }
            }

            if (reqVCVersion.CompareTo(instVCVersion) > 0)
            {
                InstallNeeded = true;
            }

            return InstallNeeded;
        }

        /// <summary>
        /// Install Microsoft VC Redist 14.x.
        /// </summary>
        /// <param name="grSetupsPath">Path to GR_Setups folder.</param>
        /// <returns>Returncode of installation.</returns>
        public static int InstallVCRedist14_32(string grSetupsPath)
        {
            // Runs the bundled x86 installer with quiet, no-restart switches and returns its exit
            // code unchanged; InstallIMRedists maps 0 and 3010 to success and 1638 to another
            // version already present. The captured console output is not used.
            int returncode;
            string command;
            string output = "";

            command = Path.Combine(grSetupsPath, "MSVCRedist14", "VC_redist.x86.exe");
            string args = @"/quiet /norestart";

            Logger.Instance.LogTraceMessage("Installing MSVCRedist X86 14.x");
            returncode = ExecuteCommandEx(new FileInfo(command), args, true, out output);

            return returncode;
        }

        /// <summary>
        /// Check VC 14.x Redist 64 bit
        /// </summary>
        /// <param name="grSetupsPath">Path to GR_Setups folder.</param>
        /// <returns>true -> Install needed; false -> Installation not needed</returns>
        public static bool CheckVCRedist14_64(string grSetupsPath)
        {
            // Follows the same steps as the x86 check but with the x64 installer and the 64-bit
            // registry view for the fallback. On a 32-bit operating system nothing is read and
            // false is returned, so the x64 runtime is never requested there.
            bool InstallNeeded = false;

            Version reqVCVersion = new Version(FileVersionInfo.GetVersionInfo(Path.Combine(grSetupsPath, "MSVCRedist14", "VC_redist.x64.exe")).ProductVersion);
            Version instVCVersion = new Version("0.0.0.0");
            int Major = 0;
            int Minor = 0;
            int Bld = 0;
            int Rbld = 0;

            RegistryKey MS_X64 = null;

            if (Environment.Is64BitOperatingSystem)
            {
                try
                {
                    MS_X64 = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\VisualStudio\\14.0\\VC\\Runtimes\\x64");

                    if (MS_X64 != null)
                    {
                        Major = (int)MS_X64.GetValue("Major");
                        Minor = (int)MS_X64.GetValue("Minor");
                        Bld = (int)MS_X64.GetValue("Bld");
                        Rbld = (int)MS_X64.GetValue("Rbld");
                    }

                    instVCVersion = new Version(Major, Minor, Bld, Rbld);
                }
                catch
                {

                    // Error. VC Redist 14.x 64bit installation required
                    InstallNeeded = true;
                }
                finally
                {
                    if (MS_X64 != null)
                    {
                        MS_X64.Close();
                    }
                }


                if (instVCVersion == new Version("0.0.0.0"))
                {
                    InstallNeeded = false;

                    try
                    {
                        MS_X64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                        MS_X64 = MS_X64.OpenSubKey(@"SOFTWARE\\Microsoft\\DevDiv\\vc\\Servicing\\14.0\\RuntimeMinimum");
                        if (MS_X64 != null)
                        {
                            instVCVersion = new Version(MS_X64.GetValue("Version").ToString());
                            // Cut to three components so it compares on the same footing as the
                            // servicing Version value.
                            reqVCVersion = new Version(reqVCVersion.Major, reqVCVersion.Minor, reqVCVersion.Build);
                        }
                    }
                    catch
                    {

                        // Error. VC Redist 14.x 64bit installation required
                        InstallNeeded = true;
                    }
                    finally
                    {
                        if (MS_X64 != null)
                        {
                            MS_X64.Close();
                        }
                    }
                }

                if (reqVCVersion.CompareTo(instVCVersion) > 0)
                {
                    InstallNeeded = true;
                }
            }

            return InstallNeeded;
        }

        /// <summary>
        /// Install Microsoft VC Redist 14.x 64bit.
        /// </summary>
        /// <param name="grSetupsPath">Path to GR_Setups folder.</param>
        /// <returns>Returncode of installation.</returns>
        public static int InstallVCRedist14_64(string grSetupsPath)
        {
            // Same as InstallVCRedist14_32 but with VC_redist.x64.exe; this method does not test
            // OS bitness itself and runs whatever CheckVCRedist14_64 decided.
            int returncode;
            string command;
            string output = "";

            command = Path.Combine(grSetupsPath, "MSVCRedist14", "VC_redist.x64.exe");
            string args = @"/quiet /norestart";

            Logger.Instance.LogTraceMessage("Installing MSVCRedist X64 14.x");
            returncode = ExecuteCommandEx(new FileInfo(command), args, true, out output);

            return returncode;
        }

        /// <summary>
        /// Check Codemeter Version.
        /// </summary>
        /// <param name="grSetupsPath">Path to GR_Setups folder.</param>
        /// <returns>true -> Install needed; false -> Installation not needed</returns>
        public static bool CheckCodemeter(string grSetupsPath)
        {
            bool InstallNeeded = false;

            // Get version from CM Runtime 32bit or 64bit reduced installation
            string CodemeterSetupFile = Path.Combine(grSetupsPath, "WibuKey", "CodeMeterRuntime.exe");
            string ReqCMVersion = "0.0.0.0";

            if (File.Exists(CodemeterSetupFile))
            {
                ReqCMVersion = FileVersionInfo.GetVersionInfo(CodemeterSetupFile).ProductVersion;
            }

            CodemeterSetupFile = Path.Combine(grSetupsPath, "WibuKey", "CodeMeterRuntime64Reduced.msi");

            if (File.Exists(CodemeterSetupFile))
            {
                // The MSI is read second, so when both packages are present its version is the one
                // that counts.
                ReqCMVersion = InternalMSIHelper.GetMsiProductVersionProperty(CodemeterSetupFile);
            }


            // Read Codemeter version from Registry
            string InstCMVersion = "0.0.0.0";
            RegistryKey CM = null;

            try
            {
                CM = Registry.LocalMachine.OpenSubKey("SOFTWARE\\WIBU-SYSTEMS\\CodeMeter");
                if (CM != null)
                {
                    // A missing RunTimeVersion value makes ToString throw on null, which the catch
                    // turns into an install request.
                    InstCMVersion = CM.GetValue("RunTimeVersion").ToString();
                }
            }
            catch
            {
                // No installation found
                InstallNeeded = true;
            }
            finally
            {
                if (CM != null)
                {
                    CM.Close();
                }
            }


            // Example: installed 1.4 against required 1.5.0 compares below zero, so an install is
            // needed. Both strings must parse as a Version, and this line is outside the try, so a
            // malformed value throws to the caller.
            if (new Version(InstCMVersion).CompareTo(new Version(ReqCMVersion)) < 0)
            {
                InstallNeeded = true;
            }

            return InstallNeeded;
        }

        /// <summary>
        /// Install Codemeter
        /// </summary>
        /// <param name="grSetupsPath">Path to GR_Setups folder.</param>
        /// <returns>Return value of installation</returns>
        public static int InstallCodemeter(string grSetupsPath)
        {
            // Prefers the setup executable, run through ExecuteCommandEx. Otherwise it installs
            // the reduced MSI through InternalMSIHelper, and only when that MSI is newer than the
            // installed runtime. Windows Explorer is checked and, if needed, started again at the
            // end on every path.
            int retval = 0;
            // Both log files of the executable path are written below this folder inside
            // CommonApplicationData, in a torneTecInstaller subfolder.
            string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "torneTec",
                                                  "CB303944-14EB-4097-95D6-04F235AC8609");

            // CodeMeter package exists as CodeMeterRuntime32.exe or CodeMeterRuntime64.exe
            string PackageFile = Path.Combine(grSetupsPath, "WibuKey", "CodeMeterRuntime.exe");
            if (File.Exists(PackageFile))
            {
                // The second log path sits inside an escaped quote pair within the ComponentArgs
                // value, so the nested quoting must stay balanced if paths or switches change.
                string packageArgs = "/i /q /Log /Logfile " + Path.Combine(logPath, "torneTecInstaller", "CodeMeterInstall.log") +
                    " /ComponentArgs \"*\":\"/qn /norestart /l*vx \"" + Path.Combine(logPath, "torneTecInstaller", "CodeMeterMSI.log") + "\"\"";

                Logger.Instance.LogTraceMessage("Installing WIBU CodeMeter Runtime");
                string output = "";
                // The executable's exit code is returned as is. This path does no version
                // comparison of its own; in InstallIMRedists, CheckCodemeter decides beforehand
                // whether this method runs at all.
                retval = ExecuteCommandEx(new FileInfo(PackageFile), packageArgs, true, out output);
            }
            else
            {
                // If we got here we need to check CodeMeterRuntime64Reduced.msi
                PackageFile = Path.Combine(grSetupsPath, "WibuKey", "CodeMeterRuntime64Reduced.msi");

                if (File.Exists(PackageFile))
                {
                    FileInfo packageFile = new FileInfo(PackageFile);
                    string codemeterProductCode = "CB303944-14EB-4097-95D6-04F235AC8609";
                    MsiVersion packageMsiVersion = null;

                    // Read Product Code and Product version from MSI file
                    try
                    {
                        // The product code result is not stored, but a failure of this read, like
                        // one of the version read, lands in the catch and ends the method with an
                        // exception.
                        InternalMSIHelper.GetMsiProductCodeProperty(packageFile.FullName);
                        string prodVer = InternalMSIHelper.GetMsiProductVersionProperty(packageFile.FullName);

                        packageMsiVersion = new MsiVersion(prodVer);
                        Logger.Instance.LogTraceMessage("MSI file product version: {0}", prodVer);
                        
                    }
                    catch (Exception ex)
                    {
                        // Could not read msi properties
                        string ErrMsg = string.Format("Can't get product code and/or version from MSI file \"{0}\". Exception: \"{1}\".",
                                            packageFile.FullName, ex.Message);
                        Logger.Instance.LogErrorMessage(ErrMsg);
                        // This failure is rethrown rather than turned into a return code, and
                        // InstallIMRedists has no try around InstallCodemeter, so it leaves the
                        // whole installation sequence.
                        throw new Exception(ErrMsg);
                    }

                    MsiVersion installedMsiVersion = null;
                    RegistryKey InstKey = null;

                    // If installed Codemeter version less that required version start installation.
                    // Check Registry key for installed product.
                    try
                    {
                        // The 64-bit view is opened explicitly. Any failure here, such as a
                        // missing value or an unparsable version, is swallowed and leaves
                        // installedMsiVersion null, which leads to an install.
                        InstKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                        InstKey = InstKey.OpenSubKey(@"SOFTWARE\WIBU-SYSTEMS\CodeMeter");
                        if (InstKey != null)
                        {
                            installedMsiVersion = new MsiVersion(InstKey.GetValue("RunTimeVersion").ToString());
                            InstKey.Close();
                        }
                    }
                    catch
                    { }
                    finally
                    {
                        if (InstKey != null)
                        {
                            InstKey.Close();
                        }
                    }

                    Logger.Instance.LogTraceMessage("Installing CodeMeter Runtime Reduced");
                    if (null != packageMsiVersion)
                    {
                        // Installs when no installed version could be read or when the installed
                        // version compares lower than the package; otherwise only a trace message
                        // is written and retval stays 0.
                        if (null == installedMsiVersion || installedMsiVersion.CompareTo(packageMsiVersion) < 0)
                        {
                            int installOutcome = InternalMSIHelper.MyInstallMsiFile(packageFile, codemeterProductCode, false);
                            retval = installOutcome;

                            // Outcomes 1 and 2 from MyInstallMsiFile also set the shared reboot
                            // flag; the outcome itself is returned unchanged to the caller.
                            if (1 == installOutcome || 2 == installOutcome)
                            {
                                torneTec.SetupGen.Helpers.RebootRequired.SetIsPrevRebootRequired();
                            }

                            Logger.Instance.LogTraceMessage("CodeMeter Runtime Reduced installed.");
                        }
                        else
                        {
                            Logger.Instance.LogTraceMessage("Newer or same CodeMeter Runtime version already installed.");
                        }
                    }
                    else
                    {
                        Logger.Instance.LogTraceMessage("No CodeMeter Runtime Reduced installation file.");
                    }
                }
            }

            // Runs on every path, including when nothing was installed or no package file was
            // found.
            CheckAndRunExplorer();


            return retval;
        }

        /// <summary>
        /// Install Matlab Integration.
        /// </summary>
        /// <param name="grSetupsPath">Path to GR_Setups folder.</param>
        /// <returns>Return value of installation.</returns>
        public static int InstallDSMINT(string grSetupsPath)
        {
            // Installs the bundled MSI through a fresh InternalMSIHelper instance and passes the
            // helper's return code through unchanged. The shared Common Files (x86)\torneTec\Setup
            // folder and true are the same arguments the other single-MSI installers here pass.
            int retval;
            string command = Path.Combine(grSetupsPath, "MatlabIntegration", "DSMINT_x64.msi");
            InternalMSIHelper helper = new InternalMSIHelper();
            retval = helper.InstallSingleMSIFile(command, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "torneTec", "Setup"), true);

            return retval;
        }

        /// <summary>
        /// Install NetAccessCollector.
        /// </summary>
        /// <param name="grSetupsPath">Path to GR_Setups folder.</param>
        /// <returns>Return value of installation.</returns>
        public static int InstallNetAccessCollector(string grSetupsPath)
        {
            // Same pattern as InstallDSMINT with NetAccessCollector.msi; the caller treats 0 and
            // 3010 as success.
            int retval;
            string command = Path.Combine(grSetupsPath, "NetAccessCollector", "NetAccessCollector.msi");
            InternalMSIHelper helper = new InternalMSIHelper();
            retval = helper.InstallSingleMSIFile(command, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "torneTec", "Setup"), true);

            return retval;
        }

        /// <summary>
        /// Install SCALEXIO HWAccess.
        /// </summary>
        /// <param name="grSetupsPath">Path to GR_Setups folder.</param>
        /// <returns>Return value of installation.</returns>
        public static int InstallSCALEXIOHWAccess(string grSetupsPath)
        {
            // Same pattern as InstallDSMINT with DSScalexioHWAccess.msi from the Scalexio folder.
            int retval;
            string command = Path.Combine(grSetupsPath, "Scalexio", "DSScalexioHWAccess.msi");
            InternalMSIHelper helper = new InternalMSIHelper();
            retval = helper.InstallSingleMSIFile(command, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "torneTec", "Setup"), true);

            return retval;
        }

        /// <summary>
        /// Install Deployment Toolset.
        /// </summary>
        /// <param name="grSetupsPath">Path to GR_Setups folder.</param>
        /// <returns>Return value of installation.</returns>
        public static int InstallDeploymentToolSet(string grSetupsPath)
        {
            // Same pattern as InstallDSMINT with DeploymentToolSet.msi.
            int retval;
            string command = Path.Combine(grSetupsPath, "DeploymentToolSet", "DeploymentToolSet.msi");
            InternalMSIHelper helper = new InternalMSIHelper();
            retval = helper.InstallSingleMSIFile(command, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "torneTec", "Setup"), true);

            return retval;
        }


        /// <summary>
        /// Install DotNet Runtime 8.0 from GR_Setups subfolders.
        /// </summary>
        /// <param name="grSetupsPath">Path to GR_Setups folder.</param>
        /// <returns>Returncode of installation.</returns>
        private static int InstallDotNet80(string grSetupsPath)
        {
            // Runs every file in the DotNet80 folder, in the order Directory.GetFiles returns
            // them, with quiet no-restart switches, and merges their exit codes. An empty folder
            // returns 0 without running anything, and a missing folder throws from GetFiles.
            int returncode = 0;

            // Read all files in GR_Setups\DotNet80 folder
            string[] DotNet80InstallerFiles = Directory.GetFiles(Path.Combine(grSetupsPath, "DotNet80"));

            string args = @"/q /norestart";
            Logger.Instance.LogTraceMessage("Installing .Net 8.0");
            string output = "";
            if (DotNet80InstallerFiles.Length > 0)
            {
                foreach (string file in DotNet80InstallerFiles)
                {
                    Logger.Instance.LogTraceMessage("Installing .Net 8.0: " + file);
                    int localVal = ExecuteCommandEx(new FileInfo(file), args, true, out output);

                    // The first non-zero code is kept, except that a 3010 is replaced by a later
                    // real failure. For example, codes 3010, 0, 5 give 3010, stay 3010, then
                    // become 5. Codes 5, 3010 stay 5, and codes 0, 3010 end as 3010.
                    if (returncode == 0)
                    {
                        returncode = localVal;
                    }
                    else if (returncode == 3010 && (localVal != 0 && localVal != 3010))
                    {
                        returncode = localVal;
                    }
                }
            }

            return returncode;
        }
        
        /// <summary>
        /// Check DotNet Runtime 8.0 from GR_Setups subfolders.
        /// </summary>
        /// <param name="grSetupsPath">Path to GR_Setups folder.</param>
        /// <returns>true -> Install needed; false -> Installation not needed</returns>
        private static bool NeedToInstallDotNet80Version(string grSetupsPath)
        {
            // Compares the first DotNet80 installer's file version, cut to Major.Minor.Build, with
            // the versioned subfolders of three shared runtime folders below Program Files\dotnet.
            // An install is needed when a runtime folder is missing, or when a non-empty runtime
            // folder holds no same-major subfolder at or above that version. It is also needed
            // when any step throws.
            bool installNeeded = false;
            try
            {
                // Only the first file is read. Indexing [0] throws on an empty folder, which the
                // outer catch turns into install needed.
                FileVersionInfo grSetupFileVersionInfo =
                    FileVersionInfo.GetVersionInfo(Directory.GetFiles(Path.Combine(grSetupsPath, "DotNet80"))[0]); // Read only first installer
                                                                                                                   // Transform FileVersion in directories name style
                var version = new Version(grSetupFileVersionInfo.FileMajorPart,
                    grSetupFileVersionInfo.FileMinorPart,
                    grSetupFileVersionInfo.FileBuildPart);
                // majorVersion is used as a plain string prefix on folder names, so for major 8
                // every folder whose name starts with the character 8 is compared.
                string majorVersion = grSetupFileVersionInfo.FileMajorPart.ToString();
                Logger.Instance.LogTraceMessage("File version of .Net 8.0 installer: " + version.ToString());
                // Directories name style is 8.X.X
                string installationRoot = string.Empty;
                RegistryKey programFilesKey = null;
                try
                {
                    // ProgramFilesDir is read from the 64-bit view. If the read fails,
                    // installationRoot stays empty and the combined paths become relative, so the
                    // existence check below then looks in the current directory.
                    programFilesKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    programFilesKey = programFilesKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion");
                    if (programFilesKey != null)
                    {
                        installationRoot = programFilesKey.GetValue("ProgramFilesDir").ToString();
                        programFilesKey.Close();
                    }
                }
                catch
                {
                }
                finally
                {
                    if (programFilesKey != null)
                    {
                        programFilesKey.Close();
                    }
                }

                installationRoot = Path.Combine(installationRoot, "dotnet", "shared");
                string dotNetCoreRuntimePath = Path.Combine(installationRoot, "Microsoft.NETCore.App");
                string dotNetDesktopRuntimePath = Path.Combine(installationRoot, "Microsoft.WindowsDesktop.App");
                string dotNetDesktopAspNetCorePath = Path.Combine(installationRoot, "Microsoft.AspNetCore.App");
                // All three runtime folders must exist; if any one is missing, the whole .NET 8
                // installer set is run.
                if (Directory.Exists(dotNetCoreRuntimePath) &&
                    Directory.Exists(dotNetDesktopRuntimePath) &&
                    Directory.Exists(dotNetDesktopAspNetCorePath))
                {
                    // .Net 8 found
                    Logger.Instance.LogTraceMessage(".Net 8.0 installation found:");
                    string[] netCoreVersionsInstalled = Directory.GetDirectories(dotNetCoreRuntimePath);
                    // An empty Microsoft.NETCore.App folder skips this block and leaves
                    // installNeeded false for the core runtime.
                    if (netCoreVersionsInstalled is { Length: > 0 })
                    {
                        var foundSameMajorVersion = false;
                        // The loop ends false at the first same-major folder whose version is at
                        // least the installer's, and otherwise ends true. Example: installer
                        // 8.0.11 with folders 8.0.6 and 8.0.12 sets true at 8.0.6, then false and
                        // breaks at 8.0.12, so this runtime needs no install.
                        foreach (string directory in netCoreVersionsInstalled)
                        {
                            var currentDir = new DirectoryInfo(directory);
                            // need only check same release major version
                            if (currentDir.Name.StartsWith(majorVersion))
                            {
                                // A folder name that Version cannot parse, such as one with a text
                                // suffix, throws and ends the whole check with install needed
                                // through the outer catch.
                                var currentInstalVersion = new Version(currentDir.Name);
                                Logger.Instance.LogTraceMessage(
                                    "Installed Microsoft.NETCore.App version: " + currentInstalVersion.ToString());
                                foundSameMajorVersion = true;
                                if (version.CompareTo(currentInstalVersion) > 0)
                                {
                                    installNeeded = true;
                                }
                                else
                                {
                                    installNeeded = false;
                                    break;
                                }
                            }
                        }

                        // Folders exist but none starts with the installer's major version, for
                        // example only 6.x and 7.x, so the installer has to run.
                        if (!foundSameMajorVersion)
                        {
                            // something went wrong while Net 8 was found
                            installNeeded = true;
                        }
                    }

                    // The same scan is repeated for the desktop runtime. Its flag is OR-ed in
                    // afterwards, so a false result here cannot clear a need already found for the
                    // core runtime.
                    var Need2InstallWindowsDesktopVersion = false;
                    string[] windowsDesktopVersionsInstalled = Directory.GetDirectories(dotNetDesktopRuntimePath);
                    if (windowsDesktopVersionsInstalled is { Length: > 0 })
                    {
                        var foundSameMajorVersion = false;
                        foreach (string directory in windowsDesktopVersionsInstalled)
                        {
                            var currentDir = new DirectoryInfo(directory);
                            // need only check same release major version
                            if (currentDir.Name.StartsWith(majorVersion))
                            {
                                var currentInstalVersion = new Version(currentDir.Name);
                                Logger.Instance.LogTraceMessage(
                                    "Installed Microsoft.WindowsDesktop.App version: " +
                                    currentInstalVersion.ToString());
                                foundSameMajorVersion = true;
                                if (version.CompareTo(currentInstalVersion) > 0)
                                {
                                    Need2InstallWindowsDesktopVersion = true;
                                }
                                else
                                {
                                    Need2InstallWindowsDesktopVersion = false;
                                    break;
                                }
                            }
                        }

                        if (!foundSameMajorVersion)
                        {
                            // badly not found
                            Need2InstallWindowsDesktopVersion = true;
                        }
                    }

                    installNeeded = installNeeded || Need2InstallWindowsDesktopVersion;

                    // Third scan, for ASP.NET Core, combined with the earlier result in the same
                    // way.
                    var Need2InstallDotNetDesktopAspNetCore = false;
                    string[] dotNetDesktopAspNetCoreVersionsInstalled =
                        Directory.GetDirectories(dotNetDesktopAspNetCorePath);
                    if (dotNetDesktopAspNetCoreVersionsInstalled is { Length: > 0 })
                    {
                        var foundSameMajorVersion = false;
                        foreach (string directory in dotNetDesktopAspNetCoreVersionsInstalled)
                        {
                            var currentDir = new DirectoryInfo(directory);
                            // need only check same release major version
                            if (currentDir.Name.StartsWith(majorVersion))
                            {
                                var currentInstalVersion = new Version(currentDir.Name);
                                Logger.Instance.LogTraceMessage(
                                    "Installed Microsoft.AspNetCore.App version: " +
                                    currentInstalVersion.ToString());
                                foundSameMajorVersion = true;
                                if (version.CompareTo(currentInstalVersion) > 0)
                                {
                                    Need2InstallDotNetDesktopAspNetCore = true;
                                }
                                else
                                {
                                    Need2InstallDotNetDesktopAspNetCore = false;
                                    break;
                                }
                            }
                        }

                        if (!foundSameMajorVersion)
                        {
                            // badly not found
                            Need2InstallDotNetDesktopAspNetCore = true;
                        }
                    }

                    installNeeded = installNeeded || Need2InstallDotNetDesktopAspNetCore;
                }
                else
                {
                    // something badly went
                    Logger.Instance.LogTraceMessage(
                        ".Net 8.0 is not installed.");
                    installNeeded = true;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.LogErrorMessage(e.Message);
                Logger.Instance.LogErrorMessage("Error while checking installed .Net 8.0 version");
                // Any exception, from an empty installer folder to an unparsable folder name, is
                // logged and answered with install needed.
                installNeeded = true;
            }

            if (installNeeded)
            {
                Logger.Instance.LogTraceMessage("Need to execute .Net 8.0 installer.");
            }
            else
            {
                Logger.Instance.LogTraceMessage("Newer or same .Net 8.0 version already installed.");
            }

            return installNeeded;
        }

        /// <summary>
        /// Check registry for pending reboot.
        /// </summary>
        /// <returns>true -> reboot; false -> no reboot</returns>
        public static bool PendingRebootCheck(Logger logger)
        {
            // Returns true when the Session Manager key holds a PendingFileRenameOperations value
            // with a non-empty string form, or when the Software\torneTec\_PendingReboot key
            // exists at all; that key's values are not read.
            bool rebootFlag = false;
            string registryPath = "";

            try
            {
                registryPath = @"SYSTEM\CurrentControlSet\Control\Session Manager";

                RegistryKey smKey = Registry.LocalMachine.OpenSubKey(registryPath);
                if (smKey != null)
                {
                    object sm = smKey.GetValue("PendingFileRenameOperations");
                    // sm.ToString() is what gets tested, so any present value whose string form is
                    // non-empty counts as a pending operation.
                    if (sm != null && !string.IsNullOrEmpty(sm.ToString()))
                    {
                        rebootFlag = true;
                    }

                    smKey.Close();
                }

                // Check for our Pending Reboot string
                registryPath = @"Software\torneTec\_PendingReboot";
                smKey = Registry.LocalMachine.OpenSubKey(registryPath);
                if (smKey != null)
                {
                    rebootFlag = true;
                    smKey.Close();
                }
            }
            catch (Exception e)
            {
                // The exception is logged and the method returns the flag as set so far, so a
                // failure while opening the second key still reports a rename found by the first.
                Logger.Instance.LogErrorMessage(e.Message);
            }

            return rebootFlag;
        }

        /// <summary>
        /// Reboot system.
        /// </summary>
        public static void RebootSystem()
        {
            // Starts shutdown.exe with -r -t 5, a restart after five seconds with the quoted
            // message, and returns at once without waiting for or checking the result.
            ProcessStartInfo startinfo = new ProcessStartInfo();
            startinfo.FileName = "shutdown.exe";
            startinfo.CreateNoWindow = true;
            startinfo.WindowStyle = ProcessWindowStyle.Hidden;
            startinfo.Arguments = "-r -t 5 -c \"torneTec Setup restarts the computer now.\"";
            Process.Start(startinfo);
        }

        /// <summary>
        /// Calculate Version from string.
        /// </summary>
        /// <param name="verString">Version string like "1.2.3.4" ...</param>
        /// <returns>Version object or null on error.</returns>
        public static Version MyVersion(string verString)
        {
            // Parses up to four dot-separated integers and fills missing parts with 0, so "1.2"
            // becomes 1.2.0.0. In these cases null is returned: five or more parts overflow the
            // four-slot array, non-numeric or empty parts fail int.Parse, negative parts fail the
            // Version constructor, and a null string fails Split.
            Version retVersion = null;

            try
            {
                int[] ver = new int[4];
                string[] parts = verString.Split(new[] { '.' });

                for (int i = 0; i <= parts.Length - 1; i++)
                {
                    ver[i] = int.Parse(parts[i]);
                }

                retVersion = new Version(ver[0], ver[1], ver[2], ver[3]);
            }
            catch
            { }

            return retVersion;
        }

        /// <summary>
        /// Execute command with own code. Wait until exited
        /// </summary>
        /// <param name="execFile">executable</param>
        /// <param name="cmdlineParameters">command line parameters</param>
        /// <param name="hidden">shows console window or not</param>
        /// <param name="output">stores outputs</param>
        /// <returns>Returns the exit code of call</returns>
        public static int ExecuteCommandEx(FileInfo execFile, string cmdlineParameters, bool hidden, out string output)
        {
            // Starts the executable with redirected output, collects standard output and error
            // line by line in the background, waits for exit and logs both streams. The return is
            // the process exit code, or -1 when starting or waiting throws. output receives
            // standard output, followed by a ---- error output ---- marker and the error text if
            // there was any.
            Logger.Instance.LogTraceMessage("Running executable \"{0}\" with parameters \"{1}\".", execFile.FullName, cmdlineParameters);

            StringBuilder collectedOutput = new StringBuilder();
            StringBuilder collectedErrorOutput = new StringBuilder();

            int retValue;
            Process process = null;

            try
            {
                process = new Process
                {
                    StartInfo =
                          {
                              FileName = execFile.FullName, Arguments = cmdlineParameters
                          }
                };

                // Relative paths inside the started program therefore resolve against the
                // executable's own folder.
                if (!(null == execFile.DirectoryName))
                {
                    process.StartInfo.WorkingDirectory = execFile.DirectoryName;
                }

                // Redirecting the streams requires UseShellExecute to be false, so the process is
                // started directly rather than through the shell.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;

                process.EnableRaisingEvents = true;

                if (hidden)
                {
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.StartInfo.CreateNoWindow = true;
                }

                // The handlers drop null and empty lines, null Data being the end-of-stream
                // signal. Each kept line gets Environment.NewLine appended, so blank lines in the
                // tool's output do not appear in the collected text.
                process.OutputDataReceived += delegate (object ob, DataReceivedEventArgs args)
                                              {
                                                  if (!string.IsNullOrEmpty(args.Data))
                                                  {
                                                      collectedOutput.Append(args.Data + Environment.NewLine);
                                                  }
                                              };
                process.ErrorDataReceived += delegate (object ob, DataReceivedEventArgs args)
                                             {
                                                 if (!string.IsNullOrEmpty(args.Data))
                                                 {
                                                     collectedErrorOutput.Append(args.Data + Environment.NewLine);

                                                 }
                                             };

                // Reading must begin after Start. Reading both streams in the background keeps a
                // child that writes a lot from blocking on a full pipe while this thread waits.
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // The parameterless WaitForExit has no timeout and, with background reading, also
                // waits until both redirected streams reach their end before returning.
                process.WaitForExit();
                retValue = process.ExitCode;

                // The code is logged in decimal and as eight hex digits; 3010 appears as 3010
                // (0x00000bc2).
                Logger.Instance.LogTraceMessage("Command returned the error code {0} (0x{0:x8})", retValue);

                if (0 < collectedOutput.Length)
                {
                    Logger.Instance.LogTraceMessage("The command returned the following standard output:");
                    Logger.Instance.LogTraceMessage("--------------------------------------");
                    Logger.Instance.LogTraceMessage(collectedOutput.ToString());
                    Logger.Instance.LogTraceMessage("--------------------------------------");
                }
                else
                {
                    Logger.Instance.LogTraceMessage("No collectedOutput");
                }

                if (0 < collectedErrorOutput.Length)
                {
                    Logger.Instance.LogTraceMessage("The command returned the following error output:");
                    Logger.Instance.LogTraceMessage("--------------------------------------");
                    Logger.Instance.LogTraceMessage(collectedErrorOutput.ToString());
                    Logger.Instance.LogTraceMessage("--------------------------------------");
                }
                else
                {
                    Logger.Instance.LogTraceMessage("No collectedErrorOutput");
                }
            }
            catch (Exception ex)
            {

                // Reached when the file cannot be started or waiting fails; any output that
                // arrived before the failure is logged before -1 is returned.
                Logger.Instance.LogErrorMessage("Error executing command \"{0}\" with parameters \"{1}\", exception: \"{2}\"",
                    execFile, cmdlineParameters, ex.Message);

                if (0 < collectedOutput.Length || 0 < collectedErrorOutput.Length)
                {
                    Logger.Instance.LogErrorMessage("The console output of the command until the error was:");

                    if (0 < collectedOutput.Length)
                    {
                        Logger.Instance.LogErrorMessage("Standard output:");
                        Logger.Instance.LogErrorMessage("--------------------------------------");
                        Logger.Instance.LogErrorMessage(collectedOutput.ToString());
                        Logger.Instance.LogErrorMessage("--------------------------------------");
                    }
                    else
                    {
                        Logger.Instance.LogTraceMessage("No collectedOutput");
                    }

                    if (0 < collectedErrorOutput.Length)
                    {
                        Logger.Instance.LogErrorMessage("Error output:");
                        Logger.Instance.LogErrorMessage("--------------------------------------");
                        Logger.Instance.LogErrorMessage(collectedErrorOutput.ToString());
                        Logger.Instance.LogErrorMessage("--------------------------------------");
                    }
                    else
                    {
                        Logger.Instance.LogTraceMessage("No collectedErrorOutput");

                    }
                }

                Logger.Instance.LogErrorMessage("Stack trace: {0}", ex.StackTrace);

                retValue = -1;
            }
            finally
            {
                if (null != process)
                {
                    process.Close();
                }
            }

            // Assembled after the finally block, so the caller also gets collected output on the
            // -1 path.
            output = collectedOutput.ToString();
            if (0 < collectedErrorOutput.Length)
            {
                output += "---- error output ----\n" + collectedErrorOutput;
            }


            return retValue;
        }

        /// <summary>
        /// Check if Disk Space is enough for installation.
        /// </summary>
        /// <returns>true -> space is OK; false -> Disk space is not enough</returns>
        public static bool CheckDiskSpace()
        {
            // Adds up a space estimate and compares it with the free bytes on the drive holding
            // CommonApplicationData. The estimate starts at 150 MB, adds 25 MB for each VC runtime
            // still needed and 70 MB always, plus 50 MB when CodeMeter is needed. With both VC
            // runtimes and CodeMeter needed it is 150+25+25+70+50 = 320 MB.
            bool diskAvailable = false;
            ulong freeBytesAvailable = 0;
            ulong totalNumberOfBytes = 0;
            ulong totalNumberOfFreeBytes = 0;
            // Minimum free space should be available on system drive
            ulong minFreeSpace = (ulong)1.5E8; // = 150 000 000 byte = 150 * 1 000 000 byte = 150 MB

            // Only totalNumberOfFreeBytes from this call is used in the comparison at the end.
            HardwareInfo.GetDiskFreeSpaceEx((Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData))), out freeBytesAvailable,
                out totalNumberOfBytes, out totalNumberOfFreeBytes);

            // Check which input data exists
            string startupPath = Application.StartupPath;
            // Same folder choice as InstallIMRedists, so the checks below look at the same
            // packages that will later be installed.
            if (!Directory.Exists(Path.Combine(Application.StartupPath, "InstallationManager")))
            {
                startupPath = Directory.GetParent(Application.StartupPath).FullName;
            }

            // Check VCRedist
            if (true == Helpers.CheckVCRedist14_32(startupPath))
            {
                minFreeSpace += (ulong)(25 * 1E6);
            }
            // The x64 check returns false on a 32-bit OS, so this 25 MB is added only on 64-bit
            // systems.
            if (true == Helpers.CheckVCRedist14_64(startupPath))
            {
                minFreeSpace += (ulong)(25 * 1E6);
            }

            // Fixed installation need for files extraction
            minFreeSpace += (ulong)(70 * 1E6);

            // Check codemeter
            if (true == Helpers.CheckCodemeter(startupPath))
            {
                minFreeSpace += (ulong)(50 * 1E6);
            }

            // Strictly greater: with an estimate of 270 MB, exactly 270 000 000 free bytes fails
            // the check.
            if (totalNumberOfFreeBytes > minFreeSpace)
            {
                diskAvailable = true;
            }

            return diskAvailable;
        }

        /// <summary>
        /// Installs Installation Manager. Check for needed redistributables and install
        /// them before.
        /// </summary>
        public static int InstallIMRedists(WelcomeDialog welcomeDialog, ProgressDialog progressDialog, string releaseVersion,
            Logger logger, bool verbose, bool update, bool repair, bool prerelease, bool notempcopy)
        {
            // Runs the full setup sequence and returns the sum of the codes left after
            // normalising, so 0 means every step succeeded. 3010 becomes 0 and sets the shared
            // reboot flag, while 1638 counts as success only in the VC and .NET steps. Progress
            // lines go to progressDialog when it is not null: 1 with a step title, 2 with an OK
            // message and 3 with an error.
            int retValue = 0;
            int retValueTotal = 0;

            // Check if installer should run in global mode, check parent directory
            string grSetupsPath = Application.StartupPath;
            // SaveConfig applies the same folder test and makes a backup only in the parent-folder
            // case.
            if (!Directory.Exists(Path.Combine(Application.StartupPath, "InstallationManager")))
            {
                grSetupsPath = Directory.GetParent(Application.StartupPath).FullName;
            }

            // Check common VS runtime files.
            if (true == CheckVCRedist14_32(grSetupsPath))
            {
                if (null != progressDialog)
                {
                    progressDialog.addItemToProgressList("Installing Microsoft VC Redist 14.x x86: ", 1);
                }

                Logger.Instance.LogTraceMessage("Installing Microsoft VC Redist 14.x x86: ");
                retValue = InstallVCRedist14_32(grSetupsPath);
                // 0 and 3010 are success. 3010 is folded to 0, so it adds nothing to retValueTotal
                // but still sets the reboot flag.
                if (0 == retValue || 3010 == retValue)
                {
                    string message = " OK";
                    if (3010 == retValue)
                    {
                        retValue = 0;
                        RebootRequired.SetIsPrevRebootRequired();
                        message = " OK, restart required";
                    }
                    if (null != progressDialog)
                    {
                        progressDialog.addItemToProgressList(message, 2);
                    }

                    Logger.Instance.LogTraceMessage(message);
                }
                else if (1638 == retValue)
                {
                    // Other version already installed or has already been installed; Installation of this product is not necessary
                    retValue = 0;
                    string message = " OK, another version is already installed.";
                    if (null != progressDialog)
                    {
                        progressDialog.addItemToProgressList(message, 2);
                    }

                    Logger.Instance.LogTraceMessage(message);
                }
                else
                {
                    if (null != progressDialog)
                    {
                        progressDialog.addItemToProgressList(" Error", 3);
                    }

                    Logger.Instance.LogErrorMessage(" Error!");
                }
                // Any other code is added unchanged, so the total is non-zero whenever a step
                // failed; that total decides the abort below.
                retValueTotal += retValue;
            }

            // Check common VC 14.0 redist x64 file.
            if (true == CheckVCRedist14_64(grSetupsPath))
            {
                if (null != progressDialog)
                {
                    progressDialog.addItemToProgressList("Installing Microsoft VC Redist 14.x x64: ", 1);
                }

                Logger.Instance.LogTraceMessage("Installing Microsoft VC Redist 14.x x64: ");
                retValue = InstallVCRedist14_64(grSetupsPath);
                if (0 == retValue || 3010 == retValue)
                {
                    string message = " OK";
                    if (3010 == retValue)
                    {
                        retValue = 0;
                        RebootRequired.SetIsPrevRebootRequired();
                        message = " OK, restart required";
                    }

                    if (null != progressDialog)
                    {
                        progressDialog.addItemToProgressList(message, 2);
                    }

                    Logger.Instance.LogTraceMessage(message);
                }
                else if (1638 == retValue)
                {
                    // Other version already installed or has already been installed; Installation of this product is not necessary
                    retValue = 0;
                    string message = " OK, another version is already installed.";
                    if (null != progressDialog)
                    {
                        progressDialog.addItemToProgressList(message, 2);
                    }

                    Logger.Instance.LogTraceMessage(message);
                }
                else
                {
                    if (null != progressDialog)
                    {
                        progressDialog.addItemToProgressList(" Error", 3);
                    }

                    Logger.Instance.LogErrorMessage(" Error!");
                }

                retValueTotal += retValue;
            }

            // Check DotNet80 runtime x64 file.
            if (true == NeedToInstallDotNet80Version(grSetupsPath))
            {
                if (null != progressDialog)
                {
                    progressDialog.addItemToProgressList("Installing .Net 8: ", 1);
                }

                Logger.Instance.LogTraceMessage("Installing .Net 8: ");
                // InstallDotNet80 has already merged the codes of all its installer files, so one
                // failing file marks the whole .NET step as failed.
                retValue = InstallDotNet80(grSetupsPath);
                if (0 == retValue || 3010 == retValue)
                {
                    string message = " OK";
                    if (3010 == retValue)
                    {
                        retValue = 0;
                        RebootRequired.SetIsPrevRebootRequired();
                        message = " OK, restart required";
                    }

                    if (null != progressDialog)
                    {
                        progressDialog.addItemToProgressList(message, 2);

                    }

                    Logger.Instance.LogTraceMessage(message);
                }
                else if (1638 == retValue)
                {
                    // Other version already installed or has already been installed; Installation of this product is not necessary
                    retValue = 0;
                    string message = " OK, another version is already installed.";
                    if (null != progressDialog)
                    {
                        progressDialog.addItemToProgressList(message, 2);

                    }

                    Logger.Instance.LogTraceMessage(message);
                }
                else
                {
                    if (null != progressDialog)
                    {
                        progressDialog.addItemToProgressList(" Error", 3);
                    }

                    Logger.Instance.LogErrorMessage(" Error!");
                }

                retValueTotal += retValue;
            }


            // Abort processing if an error occurred
            if (0 != retValueTotal)
            {
                // A failure in the runtime steps ends the process with exit code 1 before
                // CodeMeter and the MSI packages run. The message box appears only when a progress
                // dialog exists, so runs without one exit without a prompt.
                Logger.Instance.LogErrorMessage("Error while installing Redistributables!");

                if (null != progressDialog)
                {
                    progressDialog.addItemToProgressList("Error while installing redistributables!", 3);
                    MessageBox.Show("Error while installing redistributables!", "torneTec Installation Manager Setup", MessageBoxButtons.OK);
                }

                // This cannot be executed in thread
                Environment.Exit(1);
            }

            // Check Codemeter Runtime
            retValue = 0;
            // The total is reset, so the returned value counts only failures from CodeMeter
            // onward; reaching this line means the earlier steps summed to 0.
            retValueTotal = 0;
            if (true == CheckCodemeter(grSetupsPath))
            {
                if (null != progressDialog)
                {
                    progressDialog.addItemToProgressList("Installing CodeMeter runtime: ", 1);
                }

                Logger.Instance.LogTraceMessage("Installing CodeMeter runtime");
                retValue = InstallCodemeter(grSetupsPath);
                // Unlike the earlier steps, 1638 has no branch of its own here and counts as an
                // error.
                if (0 == retValue || 3010 == retValue)
                {
                    string message = " OK";
                    if (3010 == retValue)
                    {
                        retValue = 0;
                        RebootRequired.SetIsPrevRebootRequired();
                        message = " OK, restart required";
                    }

                    if (null != progressDialog)
                    {
                        progressDialog.addItemToProgressList(message, 2);
                    }

                    Logger.Instance.LogTraceMessage(message);
                }
                else
                {
                    if (null != progressDialog)
                    {
                        progressDialog.addItemToProgressList(" Error", 3);
                    }

                    Logger.Instance.LogErrorMessage(" Error!");
                }
                retValueTotal += retValue;

                // Restart CodemeterRuntime service to use installed files.
                RegistryKey InstKey = null;
                try
                {
                    InstKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    InstKey = InstKey.OpenSubKey(@"SOFTWARE\\WIBU-SYSTEMS\\CodeMeter\\Server\\CurrentVersion");
                    if (InstKey != null)
                    {
                        // ExePath must name an existing folder that contains cmu32.exe; otherwise
                        // nothing is run and no error is counted. The exit code of cmu32 is not
                        // checked, only exceptions affect the total.
                        string installPath = InstKey.GetValue("ExePath").ToString();
                        if (Directory.Exists(installPath))
                        {
                            string commandFileName = Path.Combine(installPath, "cmu32.exe");
                            if (File.Exists(commandFileName))
                            {
                                string commandArg = "--delete-server 255.255.255.255";
                                string commandOutput = string.Empty;
                                ExecuteCommandEx(new FileInfo(commandFileName), commandArg, true, out commandOutput);
                            }
                        }
                    }
                }
                catch
                {
                    // Any exception, such as a missing ExePath value, adds 1 to the total and
                    // marks the run as failed even if the CodeMeter install itself succeeded.
                    retValue = 1;
                    retValueTotal += retValue;
                }
                finally
                {
                    if (InstKey != null)
                    {
                        InstKey.Close();
                    }
                }
            }


            // Created here but used only for the main MSI at the end; the four package installers
            // create their own helper instances.
            InternalMSIHelper helper = new InternalMSIHelper();

            // Install DSMINT
            if (null != progressDialog)
            {
                progressDialog.addItemToProgressList("Installing torneTec MATLAB Integration: ", 1);
            }

            Logger.Instance.LogTraceMessage("Installing torneTec MATLAB Integration: ");
            // From here on each package is installed without a prior version check, and a failure
            // is only added to the total while the sequence goes on to the next package.
            retValue = InstallDSMINT(grSetupsPath);

            if (0 == retValue || 3010 == retValue)
            {
                string message = " OK";
                if (3010 == retValue)
                {
                    retValue = 0;
                    RebootRequired.SetIsPrevRebootRequired();
                    message = " OK, restart required";
                }

                if (null != progressDialog)
                {
                    progressDialog.addItemToProgressList(" " + message, 2);
                }

                Logger.Instance.LogTraceMessage(message);
            }
            else
            {
                if (null != progressDialog)
                {
                    progressDialog.addItemToProgressList(" Error", 3);
                }

                Logger.Instance.LogErrorMessage(" Error!");
            }

            retValueTotal += retValue;


            // Install NetAccessCollector
            if (null != progressDialog)
            {
                progressDialog.addItemToProgressList("Installing torneTec Net Access Collector: ", 1);
            }

            Logger.Instance.LogTraceMessage("Installing torneTec Net Access Collector: ");
            retValue = InstallNetAccessCollector(grSetupsPath);
            if (0 == retValue || 3010 == retValue)
            {
                string message = " OK";
                if (3010 == retValue)
                {
                    retValue = 0;
                    RebootRequired.SetIsPrevRebootRequired();
                    message = " OK, restart required";
                }

                if (null != progressDialog)
                {
                    progressDialog.addItemToProgressList(" " + message, 2);
                }

                Logger.Instance.LogTraceMessage(message);
            }
            else
            {
                if (null != progressDialog)
                {
                    progressDialog.addItemToProgressList(" Error", 3);
                }

                Logger.Instance.LogErrorMessage(" Error!");
            }
            retValueTotal += retValue;

            // Install SCALEXIO HWAccess
            if (null != progressDialog)
            {
                progressDialog.addItemToProgressList("Installing torneTec SCALEXIO Hardware Access: ", 1);
            }

            Logger.Instance.LogTraceMessage("Installing torneTec SCALEXIO Hardware Access: ");
            retValue = InstallSCALEXIOHWAccess(grSetupsPath);
            if (0 == retValue || 3010 == retValue)
            {
                string message = " OK";
                if (3010 == retValue)
                {
                    retValue = 0;
                    RebootRequired.SetIsPrevRebootRequired();
                    message = " OK, restart required";
                }

                if (null != progressDialog)
                {
                    progressDialog.addItemToProgressList(" " + message, 2);
                }

                Logger.Instance.LogTraceMessage(message);
            }
            else
            {
                if (null != progressDialog)
                {
                    progressDialog.addItemToProgressList(" Error", 3);
                }

                Logger.Instance.LogErrorMessage(" Error!");
            }
            retValueTotal += retValue;

            // Install Deployment Toolset
            if (null != progressDialog)
            {
                progressDialog.addItemToProgressList("Installing torneTec Deployment Tool Set: ", 1);
            }

            Logger.Instance.LogTraceMessage("Installing torneTec Deployment Tool Set: ");
            retValue = InstallDeploymentToolSet(grSetupsPath);
            if (0 == retValue || 3010 == retValue)
            {
                string message = " OK";
                if (3010 == retValue)
                {
                    retValue = 0;
                    RebootRequired.SetIsPrevRebootRequired();
                    message = " OK, restart required";
                }

                if (null != progressDialog)
                {
                    progressDialog.addItemToProgressList(" " + message, 2);
                }

                Logger.Instance.LogTraceMessage(message);
            }
            else
            {
                if (null != progressDialog)
                {
                    progressDialog.addItemToProgressList(" Error", 3);
                }

                Logger.Instance.LogErrorMessage(" Error!");
            }
            retValueTotal += retValue;

            // Install Installation Manager MSI
            if (null != progressDialog)
            {
                // Repair wins over update in the progress and log texts, but update wins in the
                // history entry and the final success message. With both flags set, the progress
                // list shows Repairing and the history records Update.
                if (repair)
                {
                    progressDialog.addItemToProgressList("Repairing torneTec Installation Manager: ", 1);
                }
                else if (update)
                {
                    progressDialog.addItemToProgressList("Updating torneTec Installation Manager: ", 1);
                }
                else
                {
                    progressDialog.addItemToProgressList("Installing torneTec Installation Manager: ", 1);
                }
            }

            if (repair)
            {
                Logger.Instance.LogTraceMessage("Repairing torneTec Installation Manager: ");

            }
            else if (update)
            {
                Logger.Instance.LogTraceMessage("Updating torneTec Installation Manager: ");

            }
            else
            {
                Logger.Instance.LogTraceMessage("Installing torneTec Installation Manager: ");

            }

            // Try to kill SessionManager.Grpc.Broker process. This process will be closed by the SessionManager setup. In case the SessionManager
            // setup is not called immediately, we kill the process here. This may fix a violation message during Installation Manager setup
            try
            {
                Logger.Instance.LogTraceMessage("Try to kill SessionManager.Grpc.Broker process.");
                // Every process with this name is killed before the main MSI runs; any failure,
                // such as missing rights, is ignored and the installation continues.
                Process[] grprocess = Process.GetProcessesByName("SessionManager.Grpc.Broker");
                foreach (Process proc in grprocess)
                {
                    Logger.Instance.LogTraceMessage("Kill SessionManager.Grpc.Broker process.");
                    Logger.Instance.LogTraceMessage("SessionManager.Grpc.Broker process ID: " + proc.Id);
                    proc.Kill();
                }
            }
            catch
            {
            }

            // The main MSI goes through the same InstallSingleMSIFile call and arguments as the
            // other packages.
            retValue = helper.InstallSingleMSIFile(Path.Combine(grSetupsPath, "InstallationManager", "DSInstallationManager.msi"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "torneTec", "Setup"), true);
            if (0 == retValue || 3010 == retValue)
            {
                string message = " OK";
                if (3010 == retValue)
                {
                    retValue = 0;
                    RebootRequired.SetIsPrevRebootRequired();
                    message = " OK, restart required";
                }

                if (null != progressDialog)
                {
                    progressDialog.addItemToProgressList(" " + message, 2);
                }

                Logger.Instance.LogTraceMessage(message);
                // The configuration backup runs only after the main MSI reported success, and
                // SaveConfig catches its own errors.
                SaveConfig();
            }
            else
            {
                if (null != progressDialog)
                {
                    progressDialog.addItemToProgressList(" Error", 3);
                }

                Logger.Instance.LogErrorMessage(" Error!");
            }
            retValueTotal += retValue;


            //Global Logger
            string strOperation = "Install";
            // Defaults to Install; only the history entry uses this string.
            if (true == update)
                strOperation = "Update";
            else if (true == repair)
                strOperation = "Repair";


            //Check if the folder exists after installation and start moving old temp files to the log folder
            // this only needs to be done during setups, and not during maintenance
            if (notempcopy == false)
            {
                try
                {
                    // Only top-level files are moved from the temp torneTecInstaller folder into a
                    // TempBackup_ folder in the log directory, and subfolders stay. A failing
                    // File.Move stops the remaining moves and lands in the catch.
                    DirectoryInfo diTemp = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "torneTecInstaller"));
                    if (diTemp.Exists == true)
                    {
                        Logger.Instance.LogInfoMessage("Temp torneTecInstaller directory found.");
                        FileInfo[] files = diTemp.GetFiles();
                        string timestamp = string.Format("{0:yyyy-MM-dd_HH-mm-ss-ff}", DateTime.Now);
                        string targetDir = Path.Combine(logger.LogDir(), "TempBackup_" + timestamp);

                        if (Directory.Exists(targetDir) == false)
                            Directory.CreateDirectory(targetDir);

                        files.ToList().ForEach(f =>
                        {
                            File.Move(f.FullName, Path.Combine(targetDir, f.Name));
                        });

                        Logger.Instance.LogInfoMessage("Temp files moved to: " + targetDir);
                    }

                    //Check if dir is empty (e.g. all files could noe be moved)
                    if (diTemp.Exists && diTemp.GetFiles().Length == 0 && diTemp.GetDirectories().Length == 0)
                        diTemp.Delete();
                }
                catch (Exception ex)
                {
                    Logger.Instance.LogErrorMessage(ex.Message);
                    Logger.Instance.LogErrorMessage(ex.StackTrace);
                }
            }



            //Write entry for the global logging history
            try
            {
                GlobalLog oGlobalLog = new GlobalLog();
                // With prerelease set, the name gets (PreRelease plus the MSI CreationTimestamp.
                // GetCreationTimeStamp supplies the separating space, or returns empty, which
                // gives (PreRelease).
                string strReleaseName = "torneTec Installation Manager " + releaseVersion;
                if (prerelease == true)
                    strReleaseName += " (PreRelease" + GetCreationTimeStamp() + ")";

                // The history entry goes to the folder of the current log file; a failure is only
                // logged and does not change the returned total.
                oGlobalLog.CreateGlobalLogEntry(strReleaseName, "Setup", strOperation, new FileInfo(Logger.Instance.LogFile).DirectoryName);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorMessage("Error while writing history logging: {0}", ex.Message);
            }

            // The welcome dialog receives the same total that the method returns.
            if (welcomeDialog != null)
                welcomeDialog.InstallationReady(progressDialog, retValueTotal);

            // Check success, notice
            if (0 == retValueTotal)
            {
                if (update)
                {
                    Logger.Instance.LogTraceMessage("torneTec Installation Manager updated successfully.");
                }
                else if (repair)
                {
                    Logger.Instance.LogTraceMessage("torneTec Installation Manager repaired successfully.");
                }
                else
                {
                    Logger.Instance.LogTraceMessage("torneTec Installation Manager installation successful.");
                }
            }
            else
            {
                Logger.Instance.LogErrorMessage("Errors while installing torneTec Installation Manager or required redistributables!");
            }

            return retValueTotal;
        }


        /// <summary>
        /// Check global config file for Pre-Release flag
        /// </summary>
        /// <returns>If Pre-Release versions should be installed</returns>
        public static bool CheckPreRelease()
        {
            // Loads SetupInfo.xml from the startup folder and returns true when any SetupInfo
            // element has PreRelease exactly "1". A missing file returns false. A load error, or
            // an element without the attribute, throws during the foreach and is swallowed,
            // keeping whatever flag earlier elements set.
            bool PreReleaseFlag = false;
            try
            {
                if (File.Exists(Path.Combine(Application.StartupPath, "SetupInfo.xml")))
                {
                    var items = XDocument.Load(Path.Combine(Application.StartupPath, "SetupInfo.xml")).Descendants("SetupInfo")
                            .Select(SetupInfo => new
                            {
                                PreRelease = SetupInfo.Attribute("PreRelease").Value
                            });


                    if (items != null)
                    {
                        foreach (var item in items)
                        {
                            if (item.PreRelease == "1")
                            {
                                PreReleaseFlag = true;
                            }
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
            return PreReleaseFlag;
        }

        /// <summary>
        /// Get creation timestamp for IM
        /// </summary>
        /// <returns> local creation timestamp or string empty </returns>
        public static string GetCreationTimeStamp()
        {
            // Reads the CreationTimestamp property of the main MSI, found with the same
            // startup-or-parent folder rule. A space is put in front so the result can be appended
            // directly, and any failure returns an empty string.
            string timestamp = string.Empty;
            string startupPath = Application.StartupPath;

            if (!Directory.Exists(Path.Combine(Application.StartupPath, "InstallationManager")))
            {
                startupPath = Directory.GetParent(Application.StartupPath).FullName;
            }

            try
            {
                string IMPath = Path.Combine(startupPath, "InstallationManager", "DSInstallationManager.msi");
                timestamp = " " + InternalMSIHelper.GetMsiProperty(IMPath, "CreationTimestamp");
            }
            catch
            {
                // ignored
            }

            return timestamp;
        }

        /// <summary>
        /// Check for installed old torneTec releases that does not use Legacy License Manager
        /// </summary>
        /// <param name="nogui">no gui</param>
        /// <param name="acceptlegacysw">accept legacy software</param>
        /// <returns>true -> cancel installation; false -> install</returns>
        public static bool CheckOldReleases(bool nogui, bool acceptlegacysw, string[] releases = null, string oldestAllowedRelease = "2017-B")
        {
            // When no releases are passed in, the names come from the registry through
            // GetReleaseStrings. Returns true to cancel: without GUI only when acceptlegacysw is
            // false, with GUI only when the user does not press OK. In GUI mode with
            // acceptlegacysw true, no dialog is shown and false is returned.
            releases ??= GetReleaseStrings();

            var legacyInstalled = false;
            foreach (var release in releases)
            {
                // Plain ordinal string comparison: 2016-B is older because 6 sorts before 7,
                // 2017-A is older than 2017-B, and 2017-B itself is allowed. A null entry compares
                // below any string and so counts as a legacy release.
                if (string.Compare(release, oldestAllowedRelease, StringComparison.Ordinal) < 0)
                {
                    legacyInstalled = true;
                }
            }

            if (legacyInstalled)
            {
                // Old release cannot be maintained
                string strWarning = "You are about to install a torneTec Release without Legacy License Manager " +
                    "in combination with a Release < {0}."
                    + "\n\nThis is not recommended and not supported by torneTec."
                    + "\nYou will loose the ability to manage your Legacy Licenses (via LuCM) for torneTec "
                    + "Releases < {0}"
                    + "\n\n";
                // {0} appears twice in the text, and both places get the same release name.
                strWarning = string.Format(strWarning, oldestAllowedRelease);
                Logger.Instance.LogWarningMessage(strWarning);

                // Command-line mode decides from acceptlegacysw alone and never shows a dialog.
                if (true == nogui)
                {
                    if (true == acceptlegacysw)
                    {
                        Logger.Instance.LogTraceMessage("User selected to continue by command line parameter.");
                        return false;
                    }
                    else
                    {
                        Logger.Instance.LogErrorMessage("This action needs explicit permission to continue.");
                        return true;
                    }
                }
                else
                {
                    if (false == acceptlegacysw)
                    {
                        // ask user
                        strWarning += "Click Cancel to abort torneTec Installation Manager setup or OK to continue anyway.";
                        // Button2 makes Cancel the default, so pressing Enter cancels. Any result
                        // other than OK, including closing the dialog, also cancels.
                        DialogResult result = MessageBox.Show(strWarning, "torneTec Installation Manager Setup", MessageBoxButtons.OKCancel,
                            MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);

                        if (DialogResult.OK == result)
                        {
                            Logger.Instance.LogTraceMessage("The user continues the installation.");
                            return false;
                        }
                        else
                        {
                            Logger.Instance.LogTraceMessage("The user canceled the installation.");
                            return true;

                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Save actual configuration for backup.
        /// </summary>
        public static void SaveConfig()
        {
            // Only save configuration if IM is installed in global mode
            if (Directory.Exists(Path.Combine(Application.StartupPath, "InstallationManager")) == false)
            {
                // Backs up each Configuration element of Config.xml that has Name, Description and
                // Target attributes, through SaveConfiguration.Save. The file goes to
                // CommonApplicationData\torneTec\<Target>\InstallationsConfiguration_<Name>_<timestamp>.xml.
                // Runs only when the startup folder lacks an InstallationManager subfolder and
                // Config.xml sits in the startup folder.
                if (File.Exists(Path.Combine(Application.StartupPath, "Config.xml")))
                {
                    string Name = string.Empty;
                    string Description = string.Empty;
                    string Target = string.Empty;

                    try
                    {
                        using (XmlReader Reader = XmlReader.Create(Path.Combine(Application.StartupPath, "Config.xml")))
                        while (Reader.Read())
                        {
                            if (Reader.NodeType == XmlNodeType.Element &&
                                Reader.Name == "Configuration" &&
                                Reader.HasAttributes)
                            {
                                // Elements missing any of the three attributes are skipped, and
                                // every complete element in the file triggers its own save.
                                Name = Reader.GetAttribute("Name");
                                Description = Reader.GetAttribute("Description");
                                Target = Reader.GetAttribute("Target");

                                if (!(Name == null || Description == null || Target == null))
                                {
                                    // Minute resolution: two saves with the same Name within one
                                    // minute produce the same file name.
                                    string timestamp = string.Format("{0:yyyy-MM-dd_HH-mm}", DateTime.Now);

                                    Target = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                        "torneTec",
                                        Target);
                                    if (!Directory.Exists(Target))
                                    {
                                        Directory.CreateDirectory(Target);
                                    }

                                    Target = Path.Combine(Target, "InstallationsConfiguration_" + Name + "_" + timestamp + ".xml");

                                    torneTec.SetupGen.Bootstrapper.InternalBSFunctions.SaveConfiguration.Save(Name,
                                                                                                    Description,
                                                                                                    Target);
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // Read and save errors are only logged, so the caller never sees them, and
                        // elements after the failing one are not processed.
                        Logger.Instance.LogErrorMessage("Error while saving backup configuration file!");
                        Logger.Instance.LogErrorMessage(exc.Message);
                        Logger.Instance.LogErrorMessage(exc.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Get release names from registry.
        /// </summary>
        /// <returns>Array with releases.</returns>
        private static string[] GetReleaseStrings()
        {
            // Walks each subkey of the InstallationInstances key, follows its InstallationRoot to
            // InstallationSet\Info\InstallationSetInstance.xml, and collects the root element's
            // Release attribute. The path names WOW6432Node directly instead of opening a registry
            // view. A missing base key yields an empty array.
            string RegPath = @"SOFTWARE\WOW6432Node\torneTec\InstallationInformation\InstallationInstances";
            List<string> ReleaseStrings = new List<string>();

            try
            {
                using RegistryKey BaseRegKey = Registry.LocalMachine.OpenSubKey(RegPath);
                if (null == BaseRegKey)
                {
                    return ReleaseStrings.ToArray();
                }
                foreach (string SubName in BaseRegKey.GetSubKeyNames())
                {
                    using RegistryKey SubRegKey = BaseRegKey.OpenSubKey(SubName);
                    // Subkeys without InstallationRoot are skipped silently, and a root whose XML
                    // file is missing is skipped with a warning.
                    string root = SubRegKey?.GetValue("InstallationRoot")?.ToString();
                    if (null != root)
                    {
                        string path = Path.Combine(root, "InstallationSet", "Info", "InstallationSetInstance.xml");
                        if (!File.Exists(path))
                        {
                            Logger.Instance.LogWarningMessage("Could not find the following file: " + path);
                            continue;
                        }
                        XmlDocument doc = new XmlDocument();
                        doc.Load(path);
                        // A document without a root element adds null, which CheckOldReleases then
                        // treats as an old release.
                        ReleaseStrings.Add(doc.DocumentElement?.GetAttribute("Release"));
                    }
                }
            }
            catch (Exception exc)
            {
                // An exception, such as malformed XML, ends the scan, but releases read up to that
                // point are still returned.
                Logger.Instance.LogWarningMessage(exc.Message);
            }
            return ReleaseStrings.ToArray();
        }

        /// <summary>
        /// Helper function to check for Windows Explorer and start explorer if not existing.
        /// This can be required sometimes after codemeter installation. In some cases the
        /// user can click at Explorer window until codemeter setup finished. If the user do
        /// so explorer process doesn't exists.
        /// </summary>
        private static void CheckAndRunExplorer()
        {
            // Looks for any process named explorer and, if none runs, starts the WINDIR
            // explorer.exe through the shell. Start failures are logged as warnings and never
            // thrown, so the CodeMeter result is not affected.
            Logger.Instance.LogTraceMessage("Searching Windows Explorer process ...");
            Process[] explorerProcess = Process.GetProcessesByName("explorer");
            if (null == explorerProcess || explorerProcess.Length == 0)
            {
                  Logger.Instance.LogTraceMessage("Windows Explorer process not found.");

                // Start explorer.exe
                try
                {
                    // If WINDIR is unset, the formatted path becomes \explorer.exe, relative to
                    // the current drive root, and a start failure is only logged.
                    string win = Environment.GetEnvironmentVariable("WINDIR");
                    string explorerPath = string.Format(@"{0}\{1}", win, "explorer.exe");

                    Process explorerstart = new Process();
                    explorerstart.StartInfo.FileName = explorerPath;
                    explorerstart.StartInfo.UseShellExecute = true;
                    explorerstart.Start();

                    Logger.Instance.LogTraceMessage("Windows Explorer started.");
                }
                catch (Exception e)
                {
                    Logger.Instance.LogWarningMessage("Error while starting Windows Explorer: " + e.Message);
                    Logger.Instance.LogWarningMessage(e.StackTrace);
                }
            }
            else
            {
                Logger.Instance.LogTraceMessage("Windows Explorer is running.");
            }

        }
    }
}
