using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using WindowsInstaller;
using Tornetec.SetupGen.Logging;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.MsInstallerInterface;

namespace InstallationManagerSetup
{
    /// <summary>
    /// Installs, upgrades, repairs and uninstalls MSI packages by running msiexec.exe from the
    /// system directory. Package properties are read through the Windows Installer COM automation
    /// interface.
    /// </summary>
    public class InternalMSIHelper
    {
        /// <summary>
        /// 0 and 3010 are msiexec's success exit codes, and 1605 is its unknown-product code. The
        /// negative values are this class's own codes, distinct from those Windows Installer codes.
        /// </summary>
        private const int OK = 0;
        private const int Error = -1;
        private const int OK_restart_required = 3010;
        private const int Error_MSI_Exec_failed = -100;
        private const uint ERROR_UNKNOWN_PRODUCT = 1605;

        /// <summary>
        /// This counter is static, so every instance shares it and each scheduled RunOnce value in
        /// one process gets its own name. It starts at zero in each new process.
        /// </summary>
        private static int numRunOnceValuesCreated;
        
        public InternalMSIHelper()
        {
        }

        /// <summary>
        /// Passing null for the additional files means only the MSI itself is copied.
        /// </summary>
        public int InstallSingleMSIFile(string msiFileName, string destinationDirName, bool forceRepair)
        {
            return InstallSingleMSIFile(msiFileName, null, destinationDirName, forceRepair, false);
        }

        public int InstallSingleMSIFile(string msiFileName, string destinationDirName, bool forceRepair, bool rebootOnModify)
        {
            return InstallSingleMSIFile(msiFileName, null, destinationDirName, forceRepair, rebootOnModify);
        }

        /// <param name="msiFileName">Full name of the MSI file.</param>
        /// <param name="additionalFilesToCopy">Additional files to copy.</param>
        /// <param name="destinationDirName">Name of the directory where we want to copy \"msiFileName\" to and install.</param>
        /// <param name="forceRepair">set to true if we force repair of the MSI if the target version is equal to the source version. default is false.</param>
        /// <param name="rebootOnModify">Flag, indicating wether a reboot is required after the installation. Defautl: false.</param>
        /// <returns>
        ///   OK if no error.
        ///   else signals the error
        /// </returns>
        /// <remarks>
        /// This function takes a single msi file and target directory as input.
        /// All additonal files in the same directory as \"msiFileName\" (and below)
        /// are copied to the target directory
        /// if \"destinationDirName\" is empty, files are installed where they currently are (no copy needed)
        /// if forceRepair is true: the msi is forced to be repair, even there is the same version already installed!
        /// </remarks>
        public int InstallSingleMSIFile(string msiFileName, string[] additionalFilesToCopy, string destinationDirName, bool forceRepair, bool rebootOnModify = false)
        {
            // Returns OK when nothing had to be done: the same version without forceRepair, or a
            // newer version already installed. After an install or repair, returns what that step
            // returned, so 3010 also means success.
            int result = OK;

            if (string.IsNullOrEmpty(msiFileName))
            {
                String message = String.Format("Parameter msiFilename must not be empty.");
                Logger.Instance.LogErrorMessage(message);
                return Error;
            }
            // First sanity check of the additional files
            if (additionalFilesToCopy == null)
            {
                // Later copy calls get an empty list and never a null one.
                additionalFilesToCopy = new string[0];
            }

            // First get the version and product code of the MSI file
            FileInfo msiFile, destMSIFile, finalMSIFile = null;
            try
            {
                msiFile = new FileInfo(msiFileName);
            }
            catch (Exception ex)
            {
                String message = String.Format("Can't get FileInfo for MSI file \"{0}\". Exception: \"{1}\".", 
                    msiFileName, ex.Message);
                Logger.Instance.LogErrorMessage(message);
                return Error;
            }

            // Missing source files stop here, before any COM query opens the package.
            if (msiFile == null || !msiFile.Exists)
            {
                String message = String.Format("File \"{0}\" does not exist.", msiFileName);
                Logger.Instance.LogErrorMessage(message);
                return Error;
            }

            // Base folder that the additional file names are resolved against when they are
            // copied.
            string sourceMsiDir = EndWithPathSeperator(msiFile.Directory.FullName);
            string prodCode;
            MsiVersion msiVersion;
            try
            {
                prodCode = GetMsiProductCodeProperty(msiFile.FullName);
                msiVersion = new MsiVersion(GetMsiProductVersionProperty(msiFile.FullName));
            }
            catch (Exception ex)
            {
                String message = String.Format("Can't get product code and/or version from MSI file \"{0}\". Exception: \"{1}\".", 
                    msiFile.FullName, ex.Message);
                Logger.Instance.LogErrorMessage(message);
                return Error;
            }

            // We now want to get the product code and version of the MSI file that must be copied 
            // (e.g. failback version located near the Setup.exe).
            // If these are lower or simply different than the other file - abort installation
            bool copyMSIFile = false;
            finalMSIFile = msiFile;
            // With no destination, the package is installed from where it lies and nothing is
            // copied.
            if (string.IsNullOrEmpty(destinationDirName))
            {
                Logger.Instance.LogTraceMessage("No destination directory. No need to copy.");
                destMSIFile = null;
            }
            else
            {
                string destMSIFileName = EndWithPathSeperator(destinationDirName) + msiFile.Name;
                try
                {
                    destMSIFile = new FileInfo(destMSIFileName);
                }
                catch (Exception ex)
                {
                    String message = String.Format("Can't get FileInfo for destination file \"{0}\". Exception: \"{1}\".", 
                        destMSIFileName, ex.Message);
                    Logger.Instance.LogErrorMessage(message);
                    return Error;
                }

                if (!destMSIFile.Exists)
                {
                    String message = String.Format("Destination file \"{0}\" does not exist.", 
                        destMSIFileName);
                    Logger.Instance.LogInfoMessage(message);
                    copyMSIFile = true;
                }
                else
                {
                    // Get dest version and prodcode
                    string destProdCode;
                    MsiVersion destMsiVersion;
                    try
                    {
                        destProdCode = GetMsiProductCodeProperty(destMSIFile.FullName);
                        destMsiVersion = new MsiVersion(GetMsiProductVersionProperty(destMSIFile.FullName));
                    }
                    catch (Exception ex)
                    {
                        String message = String.Format("Can't get product code and/or version from destination file \"{0}\". Exception: \"{1}\".",
                            destMSIFile.FullName, ex.Message);
                        Logger.Instance.LogErrorMessage(message);
                        return Error;
                    }

                    // Product codes are compared case-insensitively. A different product at the
                    // destination aborts the run rather than overwriting it.
                    if (prodCode.ToUpper() != destProdCode.ToUpper())
                    {
                        String message = String.Format("Source and destination product code are different! Source: \"{0}\", destination: \"{1}\".",
                            prodCode, destProdCode);
                        Logger.Instance.LogErrorMessage(message);
                        return Error;
                    }
                    else
                    {
                        // The copy is made only when the source is strictly newer. An equal or
                        // newer destination file is kept.
                        if (msiVersion > destMsiVersion)
                        {
                            Logger.Instance.LogTraceMessage("Source version greater than destination file version. Copy requested.");
                            copyMSIFile = true;
                        }
                        else
                        {
                            Logger.Instance.LogTraceMessage("Source version not greater than destination file version. No copy required.");
                        }
                    }
                }
                // From here on, install and repair run from the destination path, whether or not
                // it was refreshed.
                finalMSIFile = destMSIFile;
            }

            // To prevent an MSI installer being locked before later update of InstallationManager/SetupImagers
            // we need to ensure that not only the MSI but also the CopyMSI files will be properly copied.
            // Then, we check whether or not an installed 64-bit MSI file exists to be replaced.

            bool shallCopyMSI64File = false;
            FileInfo destMSI64File = null;
            // When the destination lies under the 32-bit Common Files folder, the same relative
            // path under the 64-bit Common Files folder is checked for a second copy of the
            // package.
            if (!string.IsNullOrEmpty(destinationDirName))
            {
                string commonFilesFolder = EndWithPathSeperator(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86));
                string commonFiles64Folder = EndWithPathSeperator(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles));

                Logger.Instance.LogTraceMessage("commonFilesFolder:   \"{0}\".", commonFilesFolder);
                Logger.Instance.LogTraceMessage("commonFiles64Folder: \"{0}\".", commonFiles64Folder);

                if (!string.IsNullOrEmpty(commonFiles64Folder))
                {
                    Logger.Instance.LogTraceMessage("commonFiles64Folder is set. Checking if we need to copy to there too.");
                    // destMSIFile is set here, because a non-empty destination either assigned it
                    // or returned Error above. Both sides end with a separator, so a folder named
                    // "CF2" cannot match a prefix "CF". The comparison is case-sensitive.
                    if (EndWithPathSeperator(destMSIFile.FullName).StartsWith(commonFilesFolder))
                    {
                        // DirectoryName "C:\CF\A\B" with commonFilesFolder "C:\CF\" (length 6)
                        // gives suffix "A\B". That suffix is then appended to the 64-bit folder.
                        String suffix = destMSIFile.DirectoryName.Substring(commonFilesFolder.Length);
                        string destMsi64FilePath = commonFiles64Folder + EndWithPathSeperator(suffix) + msiFile.Name;

                        Logger.Instance.LogTraceMessage("targetDir starts with commonFilesFolder, suffix: \"{0}\"", suffix);
                        
                        // Get dest 64 bit MSI
                        try
                        {
                            destMSI64File = new FileInfo(destMsi64FilePath);
                        }
                        catch (Exception ex)
                        {
                            Logger.Instance.LogErrorMessage("Can't get FileInfo for destination file64 \"{0}\". Exception: \"{1}\".",
                                destMsi64FilePath, ex.Message);
                            destMSI64File = null;
                        }

                        // A 64-bit copy is only refreshed when one already exists. None is created
                        // there.
                        if (destMSI64File == null || !destMSI64File.Exists)
                        {
                            Logger.Instance.LogTraceMessage("Destination file64 \"{0}\" does not exist. No copy required.", destMsi64FilePath);
                        }
                        else
                        {
                            // Get dest version and prodcode
                            string dest64ProdCode;
                            MsiVersion dest64MsiVersion;
                            try
                            {
                                dest64ProdCode = GetMsiProductCodeProperty(destMSI64File.FullName);
                                dest64MsiVersion = new MsiVersion(GetMsiProductVersionProperty(destMSI64File.FullName));
                            }
                            catch (Exception ex)
                            {
                                string message = String.Format("Can't get product code and/or version from destination file64 \"{0}\". Exception: \"{1}\".",
                                    destMSI64File.FullName, ex.Message);
                                Logger.Instance.LogErrorMessage(message);
                                // A 64-bit copy that exists but cannot be read aborts the whole
                                // install. A missing one does not.
                                return Error;
                            }

                            if (prodCode.ToUpper() != dest64ProdCode.ToUpper())
                            {
                                string message = String.Format("Source and destination product code are different! Source: \"{0}\", destination64: \"{1}\".",
                                    prodCode, dest64ProdCode);
                                Logger.Instance.LogErrorMessage(message);
                                return Error;
                            }
                            else
                            {
                                if (msiVersion > dest64MsiVersion)
                                {
                                    Logger.Instance.LogTraceMessage("Source version greater than destination file64 version. Copy requested.");
                                    shallCopyMSI64File = true;
                                }
                                else
                                {
                                    Logger.Instance.LogTraceMessage("Source version not greater than destination file64 version. No copy required.");
                                }
                            }
                        }
                    }
                }
            }

            // First we check whether the MSI is already installed by Microsoft Windows Installer.
            // This should be done using \"MsiGetComponentPath\" but unfortunately it doesn't seem to work
            // as expected if installing a different version of an MSI.
            // Therefore we use \"MsiGetProductInfo\" as advised in: 
            // MSI SDK: http://msdn.microsoft.com/en-us/library/aa372387(VS.85).aspx
            string installedVersion;
            MsiVersion installedMsiVersion;
            try
            {
                // null means the product is not installed (1605). Any other query failure throws
                // and ends the run with Error.
                installedVersion = GetInstalledProductVersion(prodCode);
                if (installedVersion != null)
                {
                    installedMsiVersion = new MsiVersion(installedVersion);
                }
                else
                {
                    // This placeholder is never compared, because every comparison below first
                    // checks installedVersion.
                    installedMsiVersion = new MsiVersion();
                }
            }
            catch (Exception ex)
            {
                String message = String.Format("Can't get installed version of product \"{0}\". Exception: \"{1}\".",
                    prodCode, ex.Message);
                Logger.Instance.LogErrorMessage(message);
                return Error;
            }
            
            // If a version of the MSI product is already installed on the machine and this version
            // is lower than the version we would like to install, then we uninstall the installed version.
            if ((installedVersion != null) && (msiVersion > installedMsiVersion))
            {
                Logger.Instance.LogTraceMessage("Product \"{0}\" already installed in version \"{1}\" and the new version \"{2}\" is higer. First uninstalling existing version.", prodCode, installedMsiVersion.ToString(), msiVersion.ToString());
                MyUninstallMsiFile(prodCode);
                Logger.Instance.LogTraceMessage("Old version of Product \"{0}\" uninstalled.", prodCode);
            }

            // The copy happens after that uninstall and before the install from finalMSIFile.
            if (copyMSIFile)
            {
                // Copy MSI file
                FileInfo res;
                try
                {
                    res = CopyMSIFile(msiFile, destinationDirName);
                }
                catch (Exception ex)
                {
                    String message = String.Format("Error copying MSI file \"{0}\" to directory \"{1}\". Exception: \"{2}\".",
                        msiFile.FullName, destinationDirName, ex.Message);
                    Logger.Instance.LogErrorMessage(message);
                    return Error;
                }

                if (res == null)
                {
                    String message = String.Format("Error copying MSI file \"{0}\" to directory \"{1}\".",
                        msiFile.FullName, destinationDirName);
                    Logger.Instance.LogErrorMessage(message);
                    return Error;
                }

                // Copy additional files, if anay
                if (!Filesystem.SimpleCopyAdditionalFiles(additionalFilesToCopy, sourceMsiDir, destinationDirName))
                {
                    String message = String.Format("Error copying additional files to directory \"{0}\".", destinationDirName);
                    Logger.Instance.LogErrorMessage(message);
                    return Error;
                }
            }

            // The 64-bit copy receives the same package and the same additional files as the main
            // destination.
            if (shallCopyMSI64File)
            {
                string destinationMsi64DirName = destMSI64File.Directory.FullName;

                // Copy MSI64 file
                FileInfo res;
                try
                {
                    res = CopyMSIFile(msiFile, destinationMsi64DirName);
                }
                catch (Exception ex)
                {
                    String message = String.Format("Error copying MSI file64 \"{0}\" to directory \"{1}\". Exception: \"{2}\".",
                        msiFile.FullName, destinationMsi64DirName, ex.Message);
                    Logger.Instance.LogErrorMessage(message);
                    return Error;
                }

                if (res == null)
                {
                    String message = String.Format("Error copying MSI file \"{0}\" to directory \"{1}\".",
                        msiFile.FullName, destinationMsi64DirName);
                    Logger.Instance.LogErrorMessage(message);
                    return Error;
                }

                // Copy additional files, if any
                if (!Filesystem.SimpleCopyAdditionalFiles(additionalFilesToCopy, sourceMsiDir, destinationMsi64DirName))
                {
                    String message = String.Format("Error copying additional files to directory \"{0}\".", destinationMsi64DirName);
                    Logger.Instance.LogErrorMessage(message);
                    return Error;
                }
            }

            // The reboot flag is set before msiexec runs, so it stays set even if the install
            // fails.
            if (installedVersion == null)
            {
                Logger.Instance.LogTraceMessage("Product \"{0}\" is not installed. Installing from file \"{1}\"", prodCode, finalMSIFile.FullName);
                // now we install the MSI if it is not already installed.
                if(rebootOnModify)
                { 
                    RebootRequired.SetIsPrevRebootRequired();
                }

                // A first install schedules no retry after a restart. Only an upgrade does.
                result = MyInstallMsiFile(finalMSIFile, prodCode);
            }
            else
            {
                Logger.Instance.LogTraceMessage("Product \"{0}\" already installed. Checking version info:", prodCode);
                Logger.Instance.LogTraceMessage("Msi file: \"{0}\", version: \"{1}\", installed version: \"{2}\".", finalMSIFile.FullName, msiVersion.ToString(), installedVersion);
                if (msiVersion > installedMsiVersion)
                {
                    Logger.Instance.LogTraceMessage("Then install the new version from \"{0}\".", finalMSIFile.FullName);
                    if(rebootOnModify)
                    { 
                        RebootRequired.SetIsPrevRebootRequired();
                    }
                    // true makes a failed upgrade schedule another attempt via RunOnce.
                    result = MyInstallMsiFile(finalMSIFile, prodCode, true);
                }
                else if (msiVersion == installedMsiVersion)
                {
                    Logger.Instance.LogTraceMessage("Same version already installed.");
                    // Without forceRepair, an equal version leaves result at OK and does nothing.
                    if (forceRepair)
                    {
                        if(rebootOnModify)
                        { 
                            RebootRequired.SetIsPrevRebootRequired();
                        }

                        Logger.Instance.LogTraceMessage("Repair of product in \"{0}\" requested.", finalMSIFile.FullName);
                        result = RepairMsiFile(finalMSIFile.FullName);
                    }
                }
                else
                {
                    // An older package never replaces a newer installed one, and OK is returned.
                    Logger.Instance.LogTraceMessage("Newer version is already installed.");
                }
            }

            return result;
        }

        /// <summary>
        /// Throws when the file is missing. Falls back to a plain install when the product is not
        /// installed. Repair failures other than 0 and 3010 return Error_MSI_Exec_failed and not
        /// the raw exit code.
        /// </summary>
        public int RepairMsiFile(string filename)
        {
            int result = OK;
            string message = string.Empty;

            FileInfo fi = new FileInfo(filename);

            if (!fi.Exists)
            {
                message = String.Format("File does not exist: {0}", filename);
                throw new Exception(message);
            }

            string prodcode = GetMsiProductCodeProperty(fi.FullName);
            string prodcodetrim = prodcode;
            // The braces are removed only to name the log folder.
            prodcodetrim = prodcodetrim.Replace("{",null);
            prodcodetrim = prodcodetrim.Replace("}",null);
            
            // Create the process to perform the repair of the MSI
            string fileLocation = Path.Combine(Environment.SystemDirectory, "msiexec.exe");

            // Create log file
            string logdir = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "torneTec", prodcodetrim);
            DirectoryInfo di = new DirectoryInfo(logdir);
            if (!di.Exists) di.Create();

            DateTime myTime = DateTime.Now;
            // The timestamp has hundredths of a second, so two runs in the same hundredth get the
            // same log name.
            string logFileTag = String.Format("{0:yyyy-MM-dd_HH-mm-ss-ff}", myTime);

            string logFile = "torneTecInstaller_" + logFileTag + ".log";

            string logFileName = new FileInfo(Path.Combine(logdir, logFile)).FullName;
            // When logFileName and log-file-Parameter contains spaces (e.g. in its path)
            // it must be enclosed in qoutation-marks
            if (Regex.IsMatch(logFileName, @"\s"))
            {
                // Without quotes, msiexec would split a path with whitespace into separate
                // arguments.
                logFileName = '\u0022' + logFileName + '\u0022';
            }

            // Check whether MSI is really installed
            string installedVersion;
            try
            {
                installedVersion = GetInstalledProductVersion(prodcode);
            }
            catch (Exception ex)
            {
                String message2 = String.Format("Can't get installed version of product \"{0}\". Exception: \"{1}\".",
                    prodcodetrim, ex.Message);
                Logger.Instance.LogErrorMessage(message2);
                return Error;
            }
            if (installedVersion == null)
            {
                Logger.Instance.LogTraceMessage("Cannot repair {0} - it is not installed.", fi.FullName);
                Logger.Instance.LogTraceMessage("Thus it will be installed now.");

                // Only the log folder depends on the code passed here, and CreateMSILogfileName
                // strips braces anyway.
                result = MyInstallMsiFile(fi,prodcodetrim);
            }
            else
            {

                string msiFileName = fi.FullName;
                // When msiFileName contains spaces (e.g. in its path)
                // it must be enclosed in qoutation-marks
                if (Regex.IsMatch(msiFileName, @"\s"))
                {
                    msiFileName = '\u0022' + msiFileName + '\u0022';
                }

                // /f with e, u, m, s and v reinstalls files of equal or older version, rewrites
                // user and machine registry entries and shortcuts, and recaches the package from
                // this file. /l*vx writes a verbose log with extra debug data.
                string arguments = @"/feumsv " + msiFileName + " /quiet /norestart /quiet /l*vx " +  logFileName;

                Logger.Instance.LogTraceMessage("Executing {0}.", fileLocation);
                Logger.Instance.LogTraceMessage("Arguments: {0}", arguments);

                // Try to MSI exec.
                try
                {
                    Logger.Instance.LogTraceMessage("Start repairing msi file");
                    Process installProcess = new Process();
                    installProcess.StartInfo = new ProcessStartInfo();
                    installProcess.StartInfo.Arguments = arguments;
                    installProcess.StartInfo.FileName = fileLocation;
                    installProcess.Start();

                    // Waits with no timeout, so a hung msiexec blocks the caller.
                    installProcess.WaitForExit();

                    int exitCode = installProcess.ExitCode;
                    result = exitCode;

                    switch (exitCode)
                    {
                        case OK:
                            Logger.Instance.LogInfoMessage("Repair succeeded.");
                            break;
                        case OK_restart_required:
                            Logger.Instance.LogInfoMessage("Repair succeeded. MSI indicates that a restart is necessary.");
                            RebootRequired.SetIsPrevRebootRequired();
                            break;
                        default:
                            result = Error_MSI_Exec_failed;
                            message = String.Format("Error repairing msi file - error code {0}", installProcess.ExitCode);
                            Logger.Instance.LogErrorMessage(message);
                            break;
                    }

                    Logger.Instance.LogTraceMessage("Closing process.");
                    installProcess.Close();
                }
                catch (System.InvalidOperationException ex)
                {
                    // result keeps the value it had before the exception.
                    Logger.Instance.LogTraceMessage(ex.Message);
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    // Only the message is kept, so callers see a plain Exception.
                    throw new Exception(ex.Message);
                }
                catch (System.ArgumentNullException ex)
                {
                    throw new Exception(ex.Message);
                }
            }

            return result;

        }

        // Querys properties of a msi-file
        // Returns the corresponding value for a given Property-Name, otherwise an empty string
        public static string GetMsiProperty(string msiFile, string property)
        {
            // Returns "" when the property is missing. COM failures propagate to the caller.
            // Record fields are 1-based.
            string result = string.Empty;
            string message = string.Empty;

            // Opens the msi-databse and executes the sql-query
            Type type = MsInstallerComInterop.GetTypeFromProgID("WindowsInstaller.Installer");

            Installer installer = (Installer)Activator.CreateInstance(type);

            // Mode 0 opens the database read-only, so the package file is not modified.
            Database database = installer.OpenDatabase(msiFile, 0);

            string sql = "SELECT Value FROM Property WHERE Property=?";

            message = String.Format("SQL Query: {0}", sql);
            Logger.Instance.LogTraceMessage(message);

            View view = database.OpenView(sql);

            Record parameters = installer.CreateRecord(1);
            // Binds the property name to the '?' placeholder instead of splicing it into the SQL
            // text.
            parameters[1] = property;

            view.Execute(parameters);

            Record record = view.Fetch();

            // If this property is not contained in the msi, then record is null and message is ""
            if (record != null)
            {
                result = record[1];
                message = String.Format("Query returned {0}", result);
                Logger.Instance.LogTraceMessage(message);
                MsInstallerComInterop.FinalReleaseComObject(record);
            }
            else
            {
                message = String.Format("Property {0} does not exist in msi file {1}", property, msiFile);
                Logger.Instance.LogErrorMessage(message);
            }

            // close database
            view.Close();
            MsInstallerComInterop.FinalReleaseComObject(parameters);
            MsInstallerComInterop.FinalReleaseComObject(view);
            MsInstallerComInterop.FinalReleaseComObject(database);

            return result;
        }

        // Querys properties of a msi-file
        // Returns the product code of a given msi-file, otherwise an empty string
        public static string GetMsiProductCodeProperty(string msiFile)
        {
            Type type = MsInstallerComInterop.GetTypeFromProgID("WindowsInstaller.Installer");

            Installer installer = (Installer)Activator.CreateInstance(type);

            // result of the sql-query
            string result = string.Empty;

            // Opens the msi-databse and executes the sql-query
            Database database = installer.OpenDatabase(msiFile, 0);

            // The Property table has the columns Property and Value, so field 2 is the value.
            string sql = "SELECT * FROM Property WHERE Property='ProductCode'";

            string message = String.Format("SQL Query: {0}", sql);
            Logger.Instance.LogTraceMessage(message);

            View view = database.OpenView(sql);

            view.Execute(null);

            Record record = view.Fetch();

            if (record != null)
            {
                result = record[2];
                message = String.Format("Query returned {0}", result);
                Logger.Instance.LogTraceMessage(message);

                MsInstallerComInterop.FinalReleaseComObject(record);
            }
            else
            {
                // Property could not be found
                message = String.Format("Property ProductCode does not exist in msi file {0}", msiFile);
                Logger.Instance.LogErrorMessage(message);
            }

            // close database
            view.Close();
            MsInstallerComInterop.FinalReleaseComObject(view);
            MsInstallerComInterop.FinalReleaseComObject(database);

            return result;
        }

        // Querys properties of a msi-file
        // Returns the product version of a given msi-file, otherwise an empty string
        public static string GetMsiProductVersionProperty(string msiFile)
        {
            Type type = MsInstallerComInterop.GetTypeFromProgID("WindowsInstaller.Installer");

            Installer installer = (Installer)Activator.CreateInstance(type);

            // result of the sql-query
            string result = string.Empty;

            // Opens the msi-databse and executes the sql-query
            Database database = installer.OpenDatabase(msiFile, 0);

            // As with ProductCode, field 2 is Value. A missing ProductVersion yields "", and
            // MsiVersion is then built from that.
            string sql = "SELECT * FROM Property WHERE Property='ProductVersion'";

            string message = String.Format("SQL Query: {0}", sql);
            Logger.Instance.LogTraceMessage(message);

            View view = database.OpenView(sql);

            view.Execute(null);

            Record record = view.Fetch();

            if (record != null)
            {
                result = record[2];
                message = String.Format("Query returned {0}", result);
                Logger.Instance.LogTraceMessage(message);

                MsInstallerComInterop.FinalReleaseComObject(record);
            }
            else
            {
                // Property could not be found
                message = String.Format("Property ProductVersion does not exist in msi file {0}", msiFile);
                Logger.Instance.LogErrorMessage(message);
            }

            // close database
            view.Close();
            MsInstallerComInterop.FinalReleaseComObject(view);
            MsInstallerComInterop.FinalReleaseComObject(database);

            return result;
        }

        /// <summary>
        /// Variant with no retry after a restart.
        /// </summary>
        private static int MyInstallMsiFile(FileInfo fimsi, string prodcode)
        {
            return MyInstallMsiFile(fimsi, prodcode, false);
        }

        /// <summary>
        /// Returns msiexec's exit code unchanged, so any nonzero code other than 3010 is a failure
        /// code. The reboot flag is set only for 3010.
        /// </summary>
        internal static int MyInstallMsiFile(FileInfo fimsi, string prodcode, bool retryAfterReboot)
        {
            int result = OK;

            Logger.Instance.LogTraceMessage("Entering MyInstallMsiFile");

            string message;

            string fileLocation = Path.Combine(Environment.SystemDirectory, "msiexec.exe");

            // Check for the existence of the file msiexec.exe
            FileInfo fi = new FileInfo(fileLocation);
            if (!fi.Exists)
            {
                message = String.Format("Cannot find file {0}", fileLocation);
                return Error;
            }

            //  Log what we are doing by printing the
            //  information from the variables fileLocation and the 
            //  arguments before executing the process.
            message = String.Format("Executing {0}", fileLocation);
            Logger.Instance.LogTraceMessage(message);

            // The returned name is already quoted when it contains whitespace.
            string logFileName = CreateMSILogfileName(prodcode);

            string msiFileName = fimsi.FullName;
            // When msiFileName contains spaces (e.g. in its path)
            // it must be enclosed in qoutation-marks
            if (Regex.IsMatch(msiFileName, @"\s"))
            {
                msiFileName = '\u0022' + msiFileName + '\u0022';
            }
            // arguments for the windows installer
            string arguments = @"/i " + msiFileName + " /quiet /norestart /l*v " + logFileName;

            message = String.Format("Arguments to msiexec: {0}", arguments);
            Logger.Instance.LogTraceMessage(message);

            // Try to MSI exec.
            try
            {
                Logger.Instance.LogTraceMessage("Start installing msi file");
                Process installProcess = new Process();
                installProcess.StartInfo = new ProcessStartInfo();
                installProcess.StartInfo.Arguments = arguments;
                installProcess.StartInfo.FileName = fileLocation;
                installProcess.Start();

                installProcess.WaitForExit();

                int exitCode = installProcess.ExitCode;
                result = exitCode;

                Logger.Instance.LogTraceMessage("Msiexec returned result: {0} (0x{0:x8}", exitCode);

                switch (exitCode)
                {
                    case OK:
                        Logger.Instance.LogInfoMessage("Installation succeeded.");
                        break;
                    case OK_restart_required:
                        Logger.Instance.LogInfoMessage("Installation succeeded. MSI indicates that a restart is necessary.");
                        RebootRequired.SetIsPrevRebootRequired();
                        break;
                    default:
                        message = String.Format("Error installing file - error code {0}", installProcess.ExitCode);
                        Logger.Instance.LogErrorMessage(message);

                        // Registers the same install command under RunOnce so Windows runs it at
                        // the next logon after a restart.
                        if (retryAfterReboot)
                        {
                            Logger.Instance.LogInfoMessage("Schedule another installation attempt after the next restart.");

                            // Make a separate log file name for installation attempt after reboot
                            string logFileNameAfterReboot = CreateMSILogfileName(prodcode);
                            // A different prefix keeps the log of the retry separate from this
                            // attempt's log.
                            logFileNameAfterReboot = logFileNameAfterReboot.Replace("torneTecInstaller", "torneTecInstall_Reboot");

                            // The executable path is quoted here. msiFileName and the log name
                            // were quoted above when needed.
                            string argumentsAfterReboot = "\"" + fileLocation + "\"" + @" /i " + msiFileName + " /quiet /norestart /l*v " + logFileNameAfterReboot;

                            // The first retry scheduled in a process gets suffix 0 and the next
                            // gets 1, so several failed upgrades do not share a value name.
                            string keyName = "torneTecInstallAfterReboot" + numRunOnceValuesCreated.ToString();

                            // We expect that no one will restart the computer more often than 2^32-1 times
                            // in the duration of one installation...
                            numRunOnceValuesCreated++;

                            Logger.Instance.LogInfoMessage("Create RunOnce key. Name: \"{0}\", Value: \"{1}\".", keyName, argumentsAfterReboot);
                            RunOnce.MakeRunOnceEntry(keyName, argumentsAfterReboot);
                        }

                        break;
                }

                Logger.Instance.LogTraceMessage("Closing process.");
                installProcess.Close();
            }
            catch (System.InvalidOperationException ex)
            {
                Logger.Instance.LogTraceMessage(ex.Message);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Process.Start throws this when msiexec cannot be started. That is reported as
                // Error.
                Logger.Instance.LogErrorMessage(ex.Message);
                return Error;
            }
            catch (System.ArgumentNullException ex)
            {
                Logger.Instance.LogErrorMessage(ex.Message);
                return Error;
            }

            return result;
        }

        /// <summary>
        /// Creates the log folder under the common application data folder, named after the product
        /// code with its outer braces trimmed ("{ABC}" gives "ABC"). Returns the full path, quoted
        /// when it contains whitespace, ready to pass to msiexec.
        /// </summary>
        public static string CreateMSILogfileName(string productCode)
        {
            char[] charsToTrim = {'{','}'};
            string productCodeTrim = productCode.Trim(charsToTrim);

            string logdir = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), 
                        "torneTec", productCodeTrim);
            
            string logFileTag = String.Format("{0:yyyy-MM-dd_HH-mm-ss-ff}", DateTime.Now);

            string logFile = "torneTecInstaller_" + logFileTag + ".log";

            DirectoryInfo di = new DirectoryInfo(logdir);
            if (!di.Exists)
            {
                di.Create();
                Logger.Instance.LogTraceMessage("Created log directory.");
            }

            string fullLogFileName = Path.Combine(di.FullName, logFile);
            // When fullLogFileName contains spaces (e.g. in its path)
            // it must be enclosed in qoutation-marks
            if (Regex.IsMatch(fullLogFileName, @"\s"))
            {
                fullLogFileName = '\u0022' + fullLogFileName + '\u0022';
            }
            Logger.Instance.LogTraceMessage("Log file name: {0}", fullLogFileName);
            return fullLogFileName;
        }

        /// <summary>
        /// Copys the MSI file to the target location
        /// </summary>
        /// <param name="msiFile">Full file name of MSI file</param>
        /// <param name="destinationDirName">Full path to where it should be copied</param>
        /// <returns>New Full qualified file name of the msi file after copy or null in case of error</returns>
        private static FileInfo CopyMSIFile(FileInfo msiFile, string destinationDirName)
        {
            // Invalid input throws instead of returning null. null is returned only when the file
            // is missing after the copy.
            if (msiFile == null)
            {
                String message = String.Format("Parameter msiFile must not be null.");
                Logger.Instance.LogFatalMessage(message);
                throw new ArgumentNullException("msiFile", message);
            }

            if (!msiFile.Exists)
            {
                String message = String.Format("The source file \"{0}\" does not exist.", msiFile);
                Logger.Instance.LogFatalMessage(message);
                throw new ArgumentNullException("msiFile", message);
            }

            if (string.IsNullOrEmpty(destinationDirName))
            {
                String message = String.Format("Parameter destinationDirName must not be empty.");
                Logger.Instance.LogErrorMessage(message);
                throw new ArgumentException(message, "destinationDirName");
            }

            Logger.Instance.LogTraceMessage("Entering CopyMSIFile \"{0}\" to \"{1}\".", msiFile.FullName, destinationDirName);

            // Check destination directory
            DirectoryInfo targetDIR;
            try
            {
                targetDIR = new DirectoryInfo(destinationDirName);
            }
            catch (Exception ex)
            {
                String message = String.Format("Could not get directory info for \"{0}\". Exception: \"{1}\".",
                    destinationDirName, ex.Message);
                Logger.Instance.LogErrorMessage(message);
                throw new Exception(message);
            }

            if (!targetDIR.Exists)
            {
                // Now we could create one 
                try
                {
                    targetDIR.Create();
                    // DirectoryInfo caches Exists, so without Refresh the check below would still
                    // report false.
                    targetDIR.Refresh();
                }
                catch (Exception ex)
                {
                    String message = String.Format("Create directory \"{0}\" failed. Exception: \"{1}\".", 
                        destinationDirName, ex.Message);
                    Logger.Instance.LogErrorMessage(message);
                    throw new Exception(message);
                }

                if (!targetDIR.Exists)
                {
                    String message = String.Format("Could not copy \"{0}\". Can't create target directory \"{1}\".", msiFile.FullName, destinationDirName);
                    Logger.Instance.LogErrorMessage(message);
                    throw new Exception(message);
                }
                else
                {
                    Logger.Instance.LogInfoMessage("Created directory {0}.", targetDIR.FullName);
                }
            }
            // The file keeps its name and only the folder changes.
            string newMSIFile = EndWithPathSeperator(targetDIR.FullName) + msiFile.Name;
            try
            {
                Logger.Instance.LogTraceMessage("Destination file: {0}", newMSIFile);

                FileInfo destFile;
                try
                {
                    destFile = new FileInfo(newMSIFile);
                }
                catch (Exception ex)
                {
                    String message = String.Format("Could not get file info for destination file \"{0}\". Exception: \"{1}\".",
                        newMSIFile, ex.Message);
                    Logger.Instance.LogErrorMessage(message);
                    throw new Exception(message);
                }

                if (!SimpleCopyAndOverwriteFile(ref msiFile, ref destFile))
                {
                    // Something went wrong...
                    return null;
                }

                // Refreshed so the returned FileInfo reports the new file's size and times.
                destFile.Refresh();

                return destFile;
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorMessage("Copy of file \"{0}\" to \"{1}\" failed: \"{2}\".", msiFile.FullName, newMSIFile, ex.Message);
                // Rewrapped with only the message, so callers must catch Exception and not a
                // specific type.
                throw new Exception(ex.Message);
            }

        } //CopyMSIFile


        /// <summary>
        ///   UnInstalls the MSI by executing msiexec.exe with command /x <PRODUCTCODE>.
        /// </summary>
        /// <param name="productCode">The productCode of the MSI to uninstall e.g. {73E57CB2-C044-4B81-B6F1-18BF81C017CB}</param>
        private static void MyUninstallMsiFile(string productCode)
        {

            // Uninstalls by product code, which is passed with its braces to /x. The exit code is
            // only logged and is not reported to the caller.
            Logger.Instance.LogTraceMessage("Entering MyUninstallMsiFile");

            string logFileName = CreateMSILogfileName(productCode);
            
            //  Log what we doing by printing the
            //  information from the variables fileLocation and the 
            //  arguments before executing the process.
            ProcessStartInfo installProcess = new ProcessStartInfo();
            installProcess.FileName = Path.Combine(Environment.SystemDirectory, "msiexec.exe");

            // arguments for the windows installer
            string arguments = @"/x " + productCode + " /quiet /norestart /l*v " + logFileName;
            installProcess.Arguments = arguments;

            string message = String.Format("uninstall arguments {0}", arguments);
            Logger.Instance.LogTraceMessage(message);


            // Try to MSI exec.
            try
            {
                Process installProc = Process.Start(installProcess);
                installProc.WaitForExit();

                int exitCode = installProc.ExitCode;

                switch (exitCode)
                {
                    case OK:
                        Logger.Instance.LogInfoMessage("Uninstall succeeded.");
                        break;
                    case OK_restart_required:
                        Logger.Instance.LogInfoMessage("Uninstall succeeded. MSI indicates that a restart is necessary.");
                        RebootRequired.SetIsPrevRebootRequired();
                        break;
                    default:
                        message = String.Format("Error uninstalling file - error code {0}", installProc.ExitCode);
                        Logger.Instance.LogErrorMessage(message);
                        break;
                }

                Logger.Instance.LogTraceMessage("Closing process.");
                installProc.Close();
            }
            catch (System.InvalidOperationException ex)
            {
                Logger.Instance.LogTraceMessage(ex.Message);
            }

        } //MyUninstallMsiFile


        /// <summary>
        /// If an MSI file is already installed on a computer the installed version can be queried by using the
        /// function "MsiGetProductInfo" with the given ProductCode. E.g. ProdCode = "{5279D3DC-689E-4CBB-951A-EDFEF098B5D0}" for
        /// torneTec_Lin32 v4.00
        /// 
        /// If the application is not installed the function returns an error code \"1605\" ("This action is only valid for products that are installed").
        /// In this case the function returns 'null'.
        /// </summary>
        /// <param name="productCode">ProductCode, e.g. ProdCode = "{5279D3DC-689E-4CBB-951A-EDFEF098B5D0}"</param>
        /// <returns>Version string of the installed prodcut if the product is installed, otherwise returns 'null'.
        /// </returns>
        public static string GetInstalledProductVersion(string productCode)
        {
            
            // Local default result is OK since we expect the plugin not to be installed normally :-).
            uint result = OK;

            if (productCode == null)
            {
                Logger.Instance.LogErrorMessage("productCode is null!");
                throw new Exception("productCode is null.");
            }

            string buffer;
            // Reads the installed version without opening any package file.
            result = MsInstallerComInterop.MsiGetProductInfo(productCode, MsInstallerComInterop.INSTALLPROPERTY_VERSIONSTRING, out buffer);
            if (ERROR_UNKNOWN_PRODUCT == result)
            {
                Logger.Instance.LogTraceMessage("The product \"{0}\" is not installed.", productCode);
                return null;
            }

            if (result != OK)
            {
                Logger.Instance.LogErrorMessage("Can't get MSI version of product \"{0}\". Error \"{1}\".", productCode, result);
                throw new Exception(String.Format("Can't get MSI version of product \"{0}\". Error \"{1}\".", productCode, result));
            }

            // So a non-null return is never empty.
            if (string.IsNullOrEmpty(buffer))
            {
                Logger.Instance.LogErrorMessage("The MSI version of product \"{0}\" is null or empty.", productCode);
                throw new Exception(String.Format("The MSI version of product \"{0}\" is null or empty.", productCode));
            }
            
            return buffer;
            
        } // GetInstalledProductVersion

        /// <summary>
        /// Copy failures throw. The copy is then installed without a retry after a restart.
        /// </summary>
        private void CopyAndInstallMsiFile(ref FileInfo msiFile, string copyTargetDir, string msiFileProductcode)
        {
            Logger.Instance.LogTraceMessage("MSI file \"{0}\" should be installed from \"{1}\".", msiFile.FullName, copyTargetDir);

            // Copy first and install from the new location
            FileInfo res;
            try
            {
                res = CopyMSIFile(msiFile, copyTargetDir);
            }
            catch (Exception ex)
            {
                String message = String.Format("Error copying MSI file \"{0}\". Exception: \"{1}\".",
                    msiFile.FullName, ex.Message);
                Logger.Instance.LogErrorMessage(message);
                throw new Exception(message);
            }

            if (res == null)
            {
                String message = String.Format("Error copying MSI file \"{0}\" to directory \"{1}\".", 
                    msiFile.FullName, copyTargetDir);
                Logger.Instance.LogErrorMessage(message);
                throw new Exception(message);
            }
            else
            {
                Logger.Instance.LogTraceMessage("Installing product \"{0}\" from file \"{1}\"", 
                    msiFileProductcode, res);
                MyInstallMsiFile(res, msiFileProductcode);
            }
        } // CopyAndInstallMsiFile

        /// <summary>
        /// Eventually remove path separators and then insert one, if not already existing at the end of
        /// the given path.
        /// </summary>
        /// <param name="path">path to modify.</param>
        private static string EndWithPathSeperator(string path)
        {
            // null and "" are returned unchanged, so an empty destination never turns into a root
            // path. "C:\A" becomes "C:\A\", while "C:\A\" and "C:/A/" stay as they are.
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString())
                && !path.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                return path.Insert(path.Length, Path.DirectorySeparatorChar.ToString());
            }
            else
            {
                return path;
            }
        }

        /// <summary>
        /// Copy a file with FileInfo's copyTo.
        /// Overwrites any allready existing destination. And removes r/o flag that might be set by
        /// our installshield setup setup pack.
        /// </summary>
        /// <param name="sourceFile">Source to copy.</param>
        /// <param name="destinationFile">Dest for copy.</param>
        /// <returns>true if successfull, else false.</returns>
        private static bool SimpleCopyAndOverwriteFile(ref FileInfo sourceFile, ref FileInfo destinationFile)
        {
            Logger.Instance.LogTraceMessage("Copy/overwrite file \"{0}\" to \"{1}\".", sourceFile.FullName, destinationFile);
            // CopyTo with overwrite fails on a read-only target, so the flag is cleared first.
            if (destinationFile.Exists && destinationFile.IsReadOnly)
            {
                Logger.Instance.LogTraceMessage("Removing readonly flag from existing destination file. It will be overwritten.");
                destinationFile.IsReadOnly = false; // Install shield on cruise control seems to set files to readonly.
            }

            sourceFile.CopyTo(destinationFile.FullName, true);
            destinationFile.Refresh();
            if (!destinationFile.Exists)
            {
                String message = String.Format("Copy of file \"{0}\" to \"{1}\" failed. Destination does not exist.",
                    sourceFile.FullName, destinationFile.FullName);
                Logger.Instance.LogErrorMessage(message);
                return false;
            }
            else
            {
                // CopyTo carries over the source's attributes. Clearing read-only here keeps the
                // next overwrite from failing.
                if (destinationFile.IsReadOnly)
                {
                    destinationFile.IsReadOnly = false;
                }
            }
            return true;
        }

    } // class InternalMSIHelper


} // namespace InstallationManagerSetup
