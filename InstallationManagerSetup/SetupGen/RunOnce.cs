using Microsoft.Win32;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// Commands that Windows runs once at the next start.
    /// </summary>
    public static class RunOnce
    {
        /// <summary>
        /// Writes a value under HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce.
        /// </summary>
        /// <param name="name">Name of the value.</param>
        /// <param name="command">Command line to run.</param>
        public static void MakeRunOnceEntry(string name, string command)
        {
            // Needs write access to HKLM. A value with the same name is replaced, so one entry per
            // name remains.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce"))
            {
                key.SetValue(name, command);
            }
        }
    }
}
