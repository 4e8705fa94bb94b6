/*
 * Drives the setup from start to finish: it reads the command-line switches, starts logging, and
 * then passes through a chain of gates before it either opens the welcome dialog or installs
 * unattended. The gates are the pre-release disclaimer, administrator rights, old releases,
 * running programs, locating the MSI and the installed version. Each gate can end the process
 * through Environment.Exit, so a later step runs only once every earlier one has passed. Most exit
 * paths first log an INSTALLER_GLOBALRETURN line with the code about to be returned, and the flags
 * gathered here are handed to the dialog or to the install helper.
 */
using torneTec.SetupGen.Helpers;
using Tornetec.SetupGen.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;
using Logger = InstallationManagerSetup.Logger;

namespace InstallationManagerSetup
{
    /// <summary>
    /// InstallationManagerSetup - This is the start program for the installation of the Installation Manager.
    /// 
    /// Input Params:
    /// 
    /// ignorependingreboot ... Ignore a pending reboot from previous installations and start the installation anyway.
    /// 
    /// verbose ... Main process logs verbose to its own main log file.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // default parameters
            bool ignorePendingReboot = false;
            bool noGui = false;
            bool verbose = false;
            bool preReleaseParam = false;
            // When set, an identical version that is already installed ends the setup with exit
            // code 0 instead of being repaired.
            bool noRepair = false;
            bool startForLegacySW = false;
            bool noTempCopy = false;
            // This redistributable version label is passed to the welcome dialog and to
            // InstallIMRedists. It also forms the product text of the global log entry on the
            // unattended path.
            string installationManagerRedistVersion = "25.2";

            //read parameters
            foreach (var arg in args)
            {
                // A switch must match the whole argument, including the leading dashes, with case
                // ignored: "--NOGUI" sets noGui, while "nogui" or "-nogui" are ignored. Unknown
                // arguments are skipped, and a repeated switch does no harm.
                if (arg.Equals("--ignorependingreboot", StringComparison.OrdinalIgnoreCase))
                    ignorePendingReboot = true;
                if (arg.Equals("--nogui", StringComparison.OrdinalIgnoreCase))
                    noGui = true;
                if (arg.Equals("--norepair", StringComparison.OrdinalIgnoreCase))
                    noRepair = true;
                if (arg.Equals("--verbose", StringComparison.OrdinalIgnoreCase))
                    verbose = true;
                if (arg.Equals("--acceptlegacysw", StringComparison.OrdinalIgnoreCase))
                    startForLegacySW = true;
                if (arg.Equals("--notempcopy", StringComparison.OrdinalIgnoreCase))
                    noTempCopy = true;
            }

            //Init Logger
            var logger = new Logger("D71E17C0-D641-4A0F-9AA3-2DFD600CB15D");
            
            // Logging works from here on because the Logger constructor above has set up the
            // shared instance. It writes every trace line to the file, while the console shows
            // only warnings and above.
            if(ignorePendingReboot || verbose)
                Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("Commandline parameter:");

            if (ignorePendingReboot)
                Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("ignorependingreboot = true");

            if (noGui)
                Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("nogui = true");

            if (verbose)
                Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("verbose = true");

            if (startForLegacySW)
                Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("acceptlegacysw = true");

            //Read setup version and type and compare with given prerelease parameter
            if (Helpers.CheckPreRelease())
            {
                // preReleaseParam is set only here, from the result of CheckPreRelease. It is
                // later passed to the dialogs and to the installer, and it adds the timestamp to
                // the version label.
                preReleaseParam = true;
                if (noGui)
                {
                    // In unattended mode nobody can confirm the disclaimer, so it is treated as
                    // accepted and only logged.
                    Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("PreRelease disclaimer accepted by setup caused by using 'nogui' parameter.");
                }
                else
                {
                    Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("Show PreRelease disclaimer");
                    var disclaimerDlg = new PreReleaseDialog(preReleaseParam);
                    // Only Cancel stops the setup, with exit code 0 since a user abort is not an
                    // error. Every other dialog result falls through and the setup continues.
                    DialogResult result = disclaimerDlg.ShowDialog(); //open modal to main window and wait for close

                    //result could be Ok or Abort
                    if (result.Equals(DialogResult.Cancel))
                    {
                        Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("User selected cancel.");
                        //installation was canceled
                        Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("INSTALLER_GLOBALRETURN: 0");
                        Environment.Exit(0);
                    }
                    else
                    {
                        Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("User accepted the prerelease disclaimer.");
                        //installation can be continued
                        //continue with setup
                    }
                }
            }

            //Admin-Test
            WindowsPrincipal pricipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            // Checks the current Windows identity against the built-in Administrators role.
            // Without that role the setup exits with 1 and shows a message box only when a GUI is
            // allowed.
            bool hasAdministrativeRight = pricipal.IsInRole(WindowsBuiltInRole.Administrator);
            if (hasAdministrativeRight == false)
            {
                if (!noGui)
                {
                    MessageBox.Show("To install this application, you need administrator rights on your computer.\n\ntorneTec Installation Manager setup aborts now.", "No Administrator Rights", MessageBoxButtons.OK);
                }
                Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage("To install this application, you need administrator rights on your computer. torneTec Installation Manager setup aborts now.");
                Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("INSTALLER_GLOBALRETURN: 1");
                Environment.Exit(1);
            }

            //Check installed releases - oldest compatible release is 2017-B
            //returns no error if Legacy SW is installed on the host PC
            if (Helpers.CheckOldReleases(noGui, startForLegacySW, null, "2017-B"))
            {
                // CheckOldReleases receives noGui, the acceptlegacysw switch and the minimum
                // release name. A true result ends the process with exit code 7, and no
                // INSTALLER_GLOBALRETURN line is logged here.
                Environment.Exit(7);
            }

            //Check Running Programs
            IList<String> guiRunningProcesses = new List<String>();
            IList<String> guilessRunningProcesses = new List<String>();
            String errorMessage = string.Empty;

            // Repeats until no configured GUI program is running. The user closes the listed
            // programs and clicks OK to check again, Cancel exits with 0, and in unattended mode
            // any running GUI program ends the setup with 1.
            do
            {
                Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage($"Check Running Programs");
                guiRunningProcesses.Clear();
                guilessRunningProcesses.Clear();
                // CheckRunningPrograms replaces both lists through its out parameters. The GUI
                // list holds only the configured GUI programs that are actually running. While
                // that list is non-empty, the GUI-less list is left unfiltered, so it is looked at
                // only after the loop.
                if (RunningPrograms.CheckRunningPrograms(out guiRunningProcesses, out guilessRunningProcesses, logger))
                {
                    //wenn guiRunningProcesses>0 2 Buttons zum weitermachen oder Abbruch
                    //wenn guiRunningProcesses==0 && guilessRunningProcesses>0 --> Prozsse abschießen
                    if ((null != guiRunningProcesses) && (guiRunningProcesses.Count > 0))
                    {
                        errorMessage = $"Close the following programs first:\n\n";
                        Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage($"Close the following programs first:");
                        foreach (String entry in guiRunningProcesses)
                        {
                            Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage($"{entry}");
                            errorMessage += $"{entry}\n";
                        }
                        errorMessage += "\nClick OK to retry or Cancel to exit torneTec Installation Manager setup.";
                        if (!noGui)
                        {
                            if (MessageBox.Show(errorMessage, "Check Running Programs", MessageBoxButtons.OKCancel) ==
                                DialogResult.Cancel)
                            {
                                Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage($"User cancelled Setup.");
                                Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("INSTALLER_GLOBALRETURN: 0");
                                Environment.Exit(0);
                            }
                            else //press retry - check process list again
                            {
                                // continue in a do-while jumps to the while condition, which still
                                // holds because the list is non-empty, so the process check runs
                                // again.
                                continue; //jump to loop start
                            }
                        }
                        else
                        {
                            Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage($"torneTec Installation Manager setup aborts now.");
                            Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("INSTALLER_GLOBALRETURN: 1");
                            Environment.Exit(1);
                        }
                    }
                }
            } while ((null != guiRunningProcesses) && (guiRunningProcesses.Count > 0));

            // A second check runs once no GUI program was found running. With an empty GUI list,
            // CheckRunningPrograms keeps only the GUI-less programs that are actually running, and
            // those are killed without asking.
            if (RunningPrograms.CheckRunningPrograms(out guiRunningProcesses, out guilessRunningProcesses, logger))
            {
                //GUI-less running processes, which done need to be informed about the installation and can could be killed
                string message = $"Terminate the following NoGui processes: ";
                if ((null != guilessRunningProcesses) && (guilessRunningProcesses.Count > 0))
                {
                    foreach (String entry in guilessRunningProcesses)
                    {
                        Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage($"{entry}");
                        message += entry + ", ";
                    }
                    // For each name, KillProceses strips the last four characters (the ".exe"),
                    // kills every process with the remaining name and waits up to four seconds for
                    // each one to exit.
                    RunningPrograms.KillProceses(guilessRunningProcesses, logger);
                }
            }
            Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("Checking running processes finished.");

            //Define Setup path
            string msiLocation = Application.StartupPath;
            // The MSI folder is the program's own directory when that directory has an
            // InstallationManager subfolder; otherwise the parent directory is used. For example,
            // a start path of ...\Media\Setup without that subfolder gives ...\Media.
            if (!Directory.Exists(Path.Combine(Application.StartupPath, "InstallationManager")))
            {
                msiLocation = Directory.GetParent(Application.StartupPath).FullName;
            }

            //Check Installation Manager installation
            int imInstallationInfo = Helpers.CheckForInstallationManager(msiLocation);
            // CheckForInstallationManager reports the state as a number, and the branches below
            // treat it as follows: -1 means the MSI was not found, 0 not installed, 1 same version
            // installed, 2 older version installed and 3 newer version installed.
            if (imInstallationInfo == -1)
            {
                Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage("Installation Manager msi file not found!");
                if (!noGui)
                {
                    MessageBox.Show("Installation Manager MSI file not found.\n\ntorneTec Installation Manager setup aborts now.", "torneTec Installation Manager Setup", MessageBoxButtons.OK);
                }
                Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("INSTALLER_GLOBALRETURN: 1");
                Environment.Exit(1);
            }
            if (imInstallationInfo == 0)
            {
                Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("torneTec Installation Manager is not installed.");
            }
            //Installation Manager is already installed
            bool repairFlag = false;
            bool updateFlag = false;
            if (imInstallationInfo == 1)
            {
                // With --norepair an identical installed version is left alone: the configuration
                // is still saved and the setup ends with 0.
                if (noRepair)
                {
                    Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("Same version of torneTec Installation Manager is already installed.");
                    Helpers.SaveConfig();
                    Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("INSTALLER_GLOBALRETURN: 0");
                    Environment.Exit(0);
                }
                Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("Same version of torneTec Installation Manager is already installed. Will be repaired.");
                // repairFlag and updateFlag are never both set, and both stay false for states 0
                // and 3. They are passed on to the welcome dialog or to InstallIMRedists.
                repairFlag = true;
            }
            else if (imInstallationInfo == 2)
            {
                Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("Older version of torneTec Installation Manager is installed. Will be updated.");
                updateFlag = true;
            }
            //Check installed version and do nothing if already installed with same or higher version
            bool imInstallationNewer = false;
            if (imInstallationInfo == 3)
            {
                Tornetec.SetupGen.Logging.Logger.Instance.LogWarningMessage("A newer version of torneTec Installation Manager is already installed!");
                imInstallationNewer = true;
                // A newer installed version ends an unattended setup with 5 after the
                // configuration is saved. With a GUI the setup continues, and the dialog learns of
                // the newer version through imInstallationNewer.
                if (noGui)
                { 
                Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("INSTALLER_GLOBALRETURN: 5");
                Helpers.SaveConfig();
                Environment.Exit(5);
                }
            }

            // Start with GUI or GUIless
            if (!noGui)
            {
                // From here the dialog drives the rest of the setup. This path has no
                // Environment.Exit call, so Main simply returns once the dialog closes.
                Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("Start GUI.");
                var welcomeDialog = new WelcomeDialog(installationManagerRedistVersion, ignorePendingReboot, verbose, logger, repairFlag, updateFlag, imInstallationNewer, preReleaseParam, noTempCopy);
                welcomeDialog.ShowDialog();
            }
            else // no gui
            {
                // Writes a blank line to the console that the Logger constructor attached to the
                // parent console. After that comes the disk-space check, which ends the unattended
                // setup with 1 when space is short.
                System.Console.Out.WriteLine("");


                //check disk space
                if (!Helpers.CheckDiskSpace())
                {
                    Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage("Not enough disk space to install torneTec Installation Manager!");
                    Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("INSTALLER_GLOBALRETURN: 1");
                    Environment.Exit(1);
                }

                //install
                int result = Helpers.InstallIMRedists(null, null, installationManagerRedistVersion, logger, verbose, updateFlag, repairFlag, preReleaseParam, noTempCopy);

                // The global log entry is written whatever the install result was, and it points
                // at the directory of this run's log file. For a pre-release the product text gets
                // the creation timestamp appended with no space, e.g. "...
                // (PreRelease<timestamp>)".
                torneTec.SetupGen.Helpers.GlobalLogging.GlobalLog globallog = new torneTec.SetupGen.Helpers.GlobalLogging.GlobalLog();
                FileInfo fi = new FileInfo(logger.Logfile());
                string installationManagerVersion = "torneTec Installation Manager " + installationManagerRedistVersion;
                if (preReleaseParam)
                {
                    installationManagerVersion += " (PreRelease" + Helpers.GetCreationTimeStamp() + ")";
                }
                globallog.CreateGlobalLogEntry(installationManagerVersion, "Setup", "Install", fi.DirectoryName);

                // Any non-zero install result is reported as exit code 1 rather than passed
                // through. Only a successful install can end with 7.
                if (result != 0)
                {
                    Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage($"Errors while installing torneTec Installation Manager or required redistributables!");
                    Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("INSTALLER_GLOBALRETURN: 1");
                    Environment.Exit(1);
                }
                else
                {
                    if (Helpers.PendingRebootCheck(logger))
                    {
                        // A pending reboot after a successful install is recorded through
                        // RebootRequired and turns the exit code from 0 into 7. Both the final log
                        // line and Environment.Exit use that code.
                        RebootRequired.SetIsPrevRebootRequired();
                        Tornetec.SetupGen.Logging.Logger.Instance.LogWarningMessage("Restart required to finish installation.");
                        result = 7;
                    }
                }

                Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("finished.");
                Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("INSTALLER_GLOBALRETURN: " + result);
                Environment.Exit(result);
            }
        }

    }
}
