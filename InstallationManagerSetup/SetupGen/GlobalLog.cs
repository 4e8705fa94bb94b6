using System;
using System.IO;

namespace torneTec.SetupGen.Helpers.GlobalLogging
{
    /// <summary>
    /// Writes the global installation history of all torneTec setups.
    /// </summary>
    public class GlobalLog
    {
        /// <summary>
        /// Appends one tab-separated line (time, release, component, operation, log folder) to the global
        /// installation history file in CommonApplicationData\torneTec.
        /// </summary>
        /// <param name="release">Release or product name that was installed.</param>
        /// <param name="component">Component that did the operation, e.g. "Setup".</param>
        /// <param name="operation">Operation, e.g. "Install", "Update" or "Repair".</param>
        /// <param name="logDirectory">Folder of the log files of the operation.</param>
        public void CreateGlobalLogEntry(string release, string component, string operation, string logDirectory)
        {
            // CommonApplicationData is shared by all users, so every setup on the machine appends
            // to this one history file.
            string historyDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "torneTec");
            Directory.CreateDirectory(historyDir);
            // Arguments are written as they are, so a tab or line break inside one shifts the
            // columns of this line. The time is local time.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2}\t{3}\t{4}", DateTime.Now, release, component, operation, logDirectory);
            File.AppendAllText(Path.Combine(historyDir, "InstallationHistory.log"), line + Environment.NewLine);
        }
    }
}
