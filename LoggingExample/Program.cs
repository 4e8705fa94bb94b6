using System;
using System.IO;
using NLog;
using Tornetec.SetupGen.Logging;
using Logger = Tornetec.SetupGen.Logging.Logger;

namespace LoggingExample
{
    /// <summary>
    /// Shows the public calls of the logging library: LoggingExample.exe [output folder] [package DB XML file]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Logs through each logger into the output folder and prints where it wrote.
        /// </summary>
        public static void Main(string[] args)
        {
            // Both arguments are optional. A relative output folder is resolved against the
            // current directory.
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "LoggingExampleOutput");
            string packageDb = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PackageDB.xml");
            Directory.CreateDirectory(folder);

            // The singleton: console, file and log4j XML file
            Logger.Instance.Init(Modes.All, Path.Combine(folder, "Logger.log"), "LoggingExample", Path.Combine(folder, "Logger.xml"));
            // Lowers only the file and XML targets to Trace, so the trace message below reaches
            // the files.
            Logger.Instance.SetLoglevel(Modes.File | Modes.XmlFile, LogLevel.Trace);
            Logger.Instance.LogTraceMessage("A trace message, written to the files only.");
            Logger.Instance.LogInfoMessage(1001, "An info message with id 1001.");
            Logger.Instance.LogWarnMessageWithCategory("A warning with the category Example.", "Example");
            LogApplication.LogPackageDbCreationVersions(packageDb, Logger.Instance);
            // Messages from here on go to Logger2.log instead of Logger.log.
            Logger.Instance.SetNewLoggingFile(Path.Combine(folder, "Logger2.log"));
            Logger.Instance.LogErrorMessage("An error message, written to the new file.");

            // The same as an instance
            LoggerNonSingleton instanceLogger = new LoggerNonSingleton();
            instanceLogger.Init(Modes.File, Path.Combine(folder, "LoggerNonSingleton.log"), "LoggingExample", null);
            instanceLogger.LogInfoMessage("An info message of the non-singleton logger.");

            // Tab-separated log with weekly archives
            using (ArchiveLogger archiveLogger = new ArchiveLogger(Path.Combine(folder, "Archive.log"), Path.Combine(folder, "Archive.{#}.log"), "LoggingExample"))
            {
                archiveLogger.LogInfoMessageWithCategory("An entry of the archive logger.", "Example");
            }
            // Flushes and closes the NLog targets before the folder is listed, so every file
            // exists with its content.
            LogManager.Shutdown();

            foreach (string file in Directory.GetFiles(folder))
            {
                Console.WriteLine("Written: " + file);
            }
        }
    }
}
