// Stand-in for the redistributable installers the setup runs: VC_redist.x86.exe, VC_redist.x64.exe (Microsoft VC++ 14),
// CodeMeterRuntime.exe (WIBU CodeMeter runtime) and the .NET 8 installer in DotNet80. Its file name says which one it
// is and its file version is the product version; run, it records the installation where the setup's checks look.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace RedistributablesStandIn
{
    /// <summary>
    /// One redistributable installer.
    /// </summary>
    public static class Redistributable
    {
        /// <summary>
        /// Installs quietly (all arguments are accepted) and returns 0.
        /// </summary>
        public static int Main(string[] args)
        {
            Assembly self = Assembly.GetEntryAssembly();
            string name = self.GetName().Name;
            FileVersionInfo version = FileVersionInfo.GetVersionInfo(self.Location);

            if (name.StartsWith("VC_redist."))
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\" + name.Substring("VC_redist.".Length)))
                {
                    key.SetValue("Major", version.FileMajorPart);
                    key.SetValue("Minor", version.FileMinorPart);
                    key.SetValue("Bld", version.FileBuildPart);
                    key.SetValue("Rbld", version.FilePrivatePart);
                }
            }
            else if (name == "CodeMeterRuntime")
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\WIBU-SYSTEMS\CodeMeter"))
                {
                    key.SetValue("RunTimeVersion", version.ProductVersion);
                }
            }
            else
            {
                // .NET 8: the runtimes go to ProgramFilesDir\dotnet\shared; where this registry has no ProgramFilesDir
                // (Windows always has one), it becomes the folder "ProgramFiles" beside the setup folder's packages.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion"))
                {
                    string programFiles = key.GetValue("ProgramFilesDir") as string;
                    if (string.IsNullOrEmpty(programFiles))
                    {
                        programFiles = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(self.Location), "..", "ProgramFiles"));
                        key.SetValue("ProgramFilesDir", programFiles);
                    }
                    string runtimeVersion = version.FileMajorPart + "." + version.FileMinorPart + "." + version.FileBuildPart;
                    foreach (string framework in new[] { "Microsoft.NETCore.App", "Microsoft.WindowsDesktop.App", "Microsoft.AspNetCore.App" })
                    {
                        Directory.CreateDirectory(Path.Combine(programFiles, "dotnet", "shared", framework, runtimeVersion));
                    }
                }
            }
            return 0;
        }
    }
}
