using Microsoft.Win32;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// Marks that a restart is required to finish an installation.
    /// </summary>
    public static class RebootRequired
    {
        /// <summary>
        /// Creates the key HKLM\Software\torneTec\_PendingReboot, which the pending reboot check reads.
        /// </summary>
        public static void SetIsPrevRebootRequired()
        {
            // Only the key's presence matters. CreateSubKey also opens an existing key, so
            // repeated calls leave one key.
            Registry.LocalMachine.CreateSubKey(@"Software\torneTec\_PendingReboot").Close();
        }
    }
}
