// Stand-in for msiexec.exe, the Windows Installer command line, which this machine lacks.
// /i <msi> installs, /x <product code> removes, /f<mode> <msi> repairs; /quiet and /norestart are accepted, /l*v <log> writes the log.
// A product counts as installed when it is recorded, as Windows Installer does, under
// HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{ProductCode} (DisplayName, DisplayVersion).
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using WindowsInstaller;

namespace WindowsInstallerStandIn
{
    /// <summary>
    /// The msiexec.exe command line.
    /// </summary>
    public static class Msiexec
    {
        private const int ERROR_SUCCESS = 0;
        private const int ERROR_UNKNOWN_PRODUCT = 1605;
        private const int ERROR_INSTALL_PACKAGE_INVALID = 1620;
        private const int ERROR_INVALID_COMMAND_LINE = 1639;

        /// <summary>
        /// Runs one msiexec command and returns its exit code.
        /// </summary>
        public static int Main(string[] args)
        {
            string action = null;
            string target = null;
            string logFile = null;
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i].ToLowerInvariant();
                if ((arg == "/i" || arg == "/x" || arg.StartsWith("/f") || arg.StartsWith("/l")) && i + 1 >= args.Length)
                {
                    return ERROR_INVALID_COMMAND_LINE;
                }
                if (arg == "/i" || arg == "/x" || arg.StartsWith("/f"))
                {
                    // Every /f repair mode acts the same here because the mode letters after /f
                    // are dropped, whereas msiexec uses those letters to choose what it
                    // reinstalls.
                    action = arg.Substring(0, 2);
                    target = args[++i];
                }
                else if (arg.StartsWith("/l"))
                {
                    logFile = args[++i];
                }
            }
            if (action == null)
            {
                return ERROR_INVALID_COMMAND_LINE;
            }

            int result = action == "/x" ? Remove(target) : InstallOrRepair(target, action == "/f");
            if (logFile != null)
            {
                // Each run appends one line to the log, unlike msiexec, which writes a detailed
                // log and overwrites the file unless the mode includes +.
                File.AppendAllText(logFile, string.Format("{0:yyyy-MM-dd HH:mm:ss} msiexec {1}{2}MainEngineThread is returning {3}{2}",
                    DateTime.Now, string.Join(" ", args), Environment.NewLine, result));
            }
            return result;
        }

        private static int InstallOrRepair(string msiFile, bool repair)
        {
            InstallerStandIn installer = new InstallerStandIn();
            string productCode, productName, productVersion;
            try
            {
                Database database = installer.OpenDatabase(msiFile, 0);
                productCode = ReadProperty(installer, database, "ProductCode");
                productName = ReadProperty(installer, database, "ProductName");
                productVersion = ReadProperty(installer, database, "ProductVersion");
            }
            catch (COMException)
            {
                return ERROR_INSTALL_PACKAGE_INVALID;
            }
            if (repair && installer.ProductState(productCode) == -1)
            {
                return ERROR_UNKNOWN_PRODUCT;
            }

            // Installing or repairing only records DisplayName and DisplayVersion, unlike msiexec,
            // which copies no files here and runs none of the package's actions.
            using (RegistryKey product = Registry.LocalMachine.CreateSubKey(InstallerStandIn.UninstallKey + "\\" + productCode))
            {
                product.SetValue("DisplayName", productName);
                product.SetValue("DisplayVersion", productVersion);
            }
            return ERROR_SUCCESS;
        }

        private static int Remove(string productCode)
        {
            if (new InstallerStandIn().ProductState(productCode) == -1)
            {
                return ERROR_UNKNOWN_PRODUCT;
            }
            Registry.LocalMachine.DeleteSubKeyTree(InstallerStandIn.UninstallKey + "\\" + productCode);
            return ERROR_SUCCESS;
        }

        private static string ReadProperty(Installer installer, Database database, string property)
        {
            View view = database.OpenView("SELECT Value FROM Property WHERE Property=?");
            Record parameters = installer.CreateRecord(1);
            parameters[1] = property;
            view.Execute(parameters);
            Record record = view.Fetch();
            view.Close();
            if (record == null)
            {
                throw new COMException("Property " + property + " is missing.");
            }
            return record[1];
        }
    }
}
