using System;
using System.Runtime.InteropServices;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// Console helpers of the setup.
    /// </summary>
    public static class Console
    {
        /// <summary>
        /// For AttachConsole, -1 means the parent process.
        /// </summary>
        private const int ATTACH_PARENT_PROCESS = -1;

        [DllImport("kernel32.dll")]
        private static extern bool AttachConsole(int dwProcessId);

        /// <summary>
        /// Attaches the process to the console of its parent, so that console output of a Windows application
        /// reaches the calling command line. Other systems already write to the parent's terminal.
        /// </summary>
        public static void ConnectToParentConsole()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // The call fails when the parent has no console, for example when started from
                // Explorer. Its result is ignored.
                AttachConsole(ATTACH_PARENT_PROCESS);
            }
        }
    }
}
