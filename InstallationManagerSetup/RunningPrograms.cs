using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.IO;

namespace InstallationManagerSetup
{
    public static class RunningPrograms
    {
        /// <summary>
        /// Reads a list of supported running Programs from file programs.txt and
        /// returns the list of all running programs
        /// </summary>
        /// <param name="listGuiProcesses">List of kown and still running processes, usually GUI  processes.</param>
        /// <param name="listGuiLessProcesses">List of kown and still running processes, usually GUI less processes.</param>
        /// <returns>False if an error occurs.</returns>
        public static bool CheckRunningPrograms(out IList<String> listGuiProcesses, out IList<String> listGuiLessProcesses, Logger logger)
        {
            bool bOpOK = true;
            listGuiProcesses = new List<string>();
            listGuiLessProcesses = new List<string>();

            // programs.txt is looked up next to the executing assembly, not in the working
            // directory.
            string programsListFile = Assembly.GetExecutingAssembly().Location;
            programsListFile = Path.GetDirectoryName(programsListFile);
            programsListFile = programsListFile + Path.DirectorySeparatorChar + "programs.txt";

            // With no programs.txt both lists stay empty and true is returned.
            if (File.Exists(programsListFile))
            {
                listGuiProcesses.Clear();
                listGuiLessProcesses.Clear();

                Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage($"Loading process list file \"{programsListFile}\".");

                //Get all running processes, which are supported by the setup

                //Read ini file from ini file handler. The check is only possible,
                //if at least one process that is defined in the ini file is running.
                IniFileHandler objIni = new IniFileHandler();
                // A read failure only makes the result false; the section lookups below still run
                // on objIni.
                try
                {
                    objIni.ReadFile(programsListFile, logger);
                }
                catch (Exception ex)
                {
                    Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage($"Can't read process list file \"{programsListFile}\", exception: \"{ex.Message}\".");
                    bOpOK = false;
                }

                //Get all GUI processes names from ini file
                Section guiSection = objIni.GetSection("GUI");

                foreach (string strKey in guiSection.Settings.Keys)
                {
                    foreach (string strValue in guiSection.Settings[strKey])
                    {
                        // The setup's own executable is skipped so it is never reported as a
                        // running program.
                        if (!strValue.Equals(@"InstallationManagerSetup.exe", StringComparison.InvariantCultureIgnoreCase))
                        {
                            listGuiProcesses.Add(strValue);
                        }
                    }
                }

                //Checks, if one of the Processes read from ini file are running
                foreach (string strProcess in new List<String>(listGuiProcesses))
                {
                    // The loop runs over a copy because entries are removed from listGuiProcesses
                    // inside it. Each entry must be at least four characters; the last four are
                    // dropped, so "Editor.exe" becomes "Editor".
                    string strOnlyProcessName = strProcess.Substring(0, strProcess.Length - 4);
                    if (Process.GetProcessesByName(strOnlyProcessName).Length == 0)
                    {
                        listGuiProcesses.Remove(strProcess);
                    }
                    else
                    {
                        //Found a running GUI process
                        Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage($"   GUI process: \"{strOnlyProcessName}\" is still running.");
                    }
                }

                // Get all GUI less processes names from ini file
                Section guilessSection = objIni.GetSection("GUIless");

                foreach (string strKey in guilessSection.Settings.Keys)
                {
                    foreach (string strValue in guilessSection.Settings[strKey])
                    {
                        listGuiLessProcesses.Add(strValue);
                    }
                }

                // GUI-less processes are only checked when no GUI process runs. Otherwise
                // listGuiLessProcesses keeps every configured name, running or not.
                if (0 == listGuiProcesses.Count)
                {
                    //Checks, if one of the Processes read from ini file are running
                    foreach (string strProcess in new List<String>(listGuiLessProcesses))
                    {
                        string strOnlyProcessName = strProcess.Substring(0, strProcess.Length - 4);
                        if (Process.GetProcessesByName(strOnlyProcessName).Length == 0)
                        {
                            listGuiLessProcesses.Remove(strProcess);
                        }
                        else
                        {
                            // Found a running GUI less process - normaly that would be OK. But some of the GUI less processes must be stopped.
                            Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage($"   GUI less process: \"{strOnlyProcessName}\" is still running - must be terminated.");
                        }
                    }
                }
            }

            return bOpOK;
        }

        /// <summary>
        /// Kill the processes given in the list.
        /// </summary>
        /// <param name="listProcessesToKill"></param>
        /// <param name="logger"></param>
        public static void KillProceses(IList<String> listProcessesToKill, Logger logger)
        {
            // Same rule as above: the last four characters are cut off, so shorter names throw.
            foreach (string strProcess in listProcessesToKill)
            {
                //Remove ".exe" in order to get Windows process name
                string strOnlyProcessName = strProcess.Substring(0, strProcess.Length - 4);

                foreach (Process process in Process.GetProcesses())
                {
                    // Every instance with that name is stopped. The comparison here is exact and
                    // case-sensitive.
                    if (process.ProcessName == strOnlyProcessName)
                    {
                        Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage($"Stopping process: {strOnlyProcessName}");
                        process.Kill();
                        // Waits at most 4 seconds per process. A timeout is ignored, and an
                        // exception from Kill is not caught and ends the loop.
                        process.WaitForExit(4000);
                    }
                }
            }
        }
    }
}
