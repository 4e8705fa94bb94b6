using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstallationManagerSetup.Tests
{
    /// <summary>
    /// Shared test set-up: a registry of the test run's own, the setup's logger, the stand-in msiexec.exe in the working
    /// directory, and MSI packages built by wixl.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string RepoRoot = FindRepoRoot();
        /// <summary>
        /// A fresh folder for each test run, so runs never see each other's files.
        /// </summary>
        public static readonly string TempRoot = Path.Combine(Path.GetTempPath(), "InstallationManagerSetup.Tests", Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs once per test run. Tests share this state, which is why parallel test runs are
        /// turned off.
        /// </summary>
        static TestEnvironment()
        {
            Directory.CreateDirectory(TempRoot);
            // Registry calls from the tests, and from processes started without their own
            // registry, go to a folder in TempRoot.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(TempRoot, "registry"));
            // This becomes Run's default working directory, and the msiexec.exe next to the test
            // assembly is found from here.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Only its construction matters. The instance isn't kept.
            new Logger("InstallationManagerSetup.Tests");
            // Removes the whole folder, registry included, when the process ends.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(TempRoot, true);
        }

        /// <summary>
        /// Makes sure the static set-up has run.
        /// </summary>
        public static void Init()
        {
        }

        /// <summary>
        /// A new empty folder below the test run's temporary folder.
        /// </summary>
        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(TempRoot, Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// Builds an MSI package with wixl from the stand-in's Product.wxs.
        /// </summary>
        public static string BuildMsi(string file, string productCode, string version, string name = "Test Product")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            string wxs = Path.Combine(RepoRoot, "stubs", "WindowsInstaller", "Product.wxs");
            Run("wixl", $"-D ProductCode={productCode} -D \"ProductName={name}\" -D ProductVersion={version} -D CreationTimestamp=2025-01-31_12-00 -o \"{file}\" \"{wxs}\"");
            return file;
        }

        /// <summary>
        /// Runs a program, waits for it and returns its exit code; its output goes to a file, never to a pipe.
        /// </summary>
        public static int Run(string program, string arguments, string workingDirectory = null, string registry = null)
        {
            string output = Path.Combine(TempRoot, Guid.NewGuid().ToString("N") + ".out");
            // bash gets the program as $0 and the arguments as $@ after its own word splitting, so
            // quoted parts in arguments stay together.
            ProcessStartInfo start = new ProcessStartInfo("bash", $"-c '\"$0\" \"$@\" > \"{output}\" 2>&1' {program} {arguments}");
            start.UseShellExecute = false;
            start.WorkingDirectory = workingDirectory ?? Environment.CurrentDirectory;
            if (registry != null)
            {
                start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            }
            using (Process process = Process.Start(start))
            {
                // Ten minutes. On timeout the message shows the output so far.
                Assert.True(process.WaitForExit(600000), program + " did not end: " + File.ReadAllText(output));
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Reads a file that a logger may still hold open.
        /// </summary>
        public static string ReadShared(string file)
        {
            // ReadWrite and Delete sharing allow opening a file that another stream is still
            // writing.
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        private static string FindRepoRoot()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test assembly. Past the file system root, Parent is null and the
            // loop throws.
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "WindowsInstaller")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }
    }
}
