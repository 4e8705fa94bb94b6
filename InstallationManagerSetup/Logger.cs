using System;
using System.Linq;
using System.Text;
using System.IO;
using BS = Tornetec.SetupGen.Logging;
using Tornetec.SetupGen.Logging;
using NLog;
using System.Reflection;
using System.Diagnostics;

namespace InstallationManagerSetup
{
    /// <summary>
    /// Defines a global logger, which can be used to create easily log files and keep all log messages together in one and the same file.
    /// Initializes the shared logger instance to write a log file in CommonApplicationData\torneTec\&lt;setup GUID&gt;\dSPACEInstaller\.
    /// </summary>
    public class Logger
    {
        private string logFile;
        private string logDir;

        /// <summary>
        /// Gets the shared logger instance, which writes to the log file this logger has created.
        /// </summary>
        public static BS.Logger Instance
        {
            get
            {
                return BS.Logger.Instance;
            }
        }

        public Logger(string setupGUID)
        {
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            // The folder is CommonApplicationData\torneTec\<setupGUID>\torneTecInstaller, so
            // setupGUID has to be a valid single folder name.
            this.logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), $"torneTec", setupGUID, "torneTecInstaller");
            // CreateDirectory also creates the missing torneTec and GUID levels above it.
            if (!Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);  
            }
            // The name pattern is torneTecInstallationManagerSetup_yyyy-MM-dd_HH-mm-ss-ff.log. The
            // hundredths of a second keep runs started within the same second in separate files.
            this.logFile = Path.Combine(this.logDir, $"torneTecInstallationManagerSetup_{getTimeString(true)}.log");

            // Define a console layout that can differ from the file layout
            string consoleLayout = @"${date:format=HH\:mm\:ss} ${level:uppercase=true:padding=-5:fixedLength=true} : ${message}";

            // Define the default file layout

            string fileLayout =
                    @"${counter:sequence=LogToFile:padding=5:fixedLength=true} " +
                    @"${longdate} " +
                    @"${level:uppercase=true:padding=-5:fixedLength=true} " +
                    @"${callsite:className=true:fileName=false:includeSourcePath=false:methodName=true:cleanNamesOfAnonymousDelegates=false}:" +
                    "${literal:text=\t} " +
                    @"${message}";

            BS.Logger.Instance.Init(Modes.Console | Modes.File, this.logFile, "torneTec Installation Manager " + version.Major.ToString() + "." + version.Minor.ToString() + " ", null, Encoding.UTF8, fileLayout, consoleLayout);
            // The console shows only warnings and above, while the file keeps everything from
            // Trace. The trace messages below therefore reach the file only.
            BS.Logger.Instance.SetLoglevel(Modes.Console, NLog.LogLevel.Warn);
            BS.Logger.Instance.SetLoglevel(Modes.File, NLog.LogLevel.Trace);

            BS.Logger.Instance.LogTraceMessage("torneTec Installation Manager " + version.Major.ToString() + "." + version.Minor.ToString());
            // This is the file version resource of the executable, which can differ from the
            // assembly version logged above.
            string mainAssemblyVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            BS.Logger.Instance.LogTraceMessage("Installer version: " + mainAssemblyVersion);
            torneTec.SetupGen.Helpers.Console.ConnectToParentConsole();
        }

        public string Logfile()
        {
            return this.logFile;
        }

        public string LogDir()
        {
            return this.logDir;
        }

        /// <summary>
        /// The true form has no colons, because colons are not allowed in Windows file names. The
        /// false form is for display. Both use local time.
        /// </summary>
        private string getTimeString(bool filename)
        {
            string datetime = "";

            if (filename == true)
            {
                datetime = string.Format("{0:yyyy-MM-dd_HH-mm-ss-ff}", DateTime.Now);
            }
            else
            {
                datetime = string.Format("{0:yyyy.MM.dd HH:mm:ss}", DateTime.Now);
            }

            return datetime;
        }
    }
}
