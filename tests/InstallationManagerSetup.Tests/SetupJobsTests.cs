/*
 * Each test runs the setup as a separate process and judges it by the exit code, by the single new
 * log file that appears in LogDir during the run, by the values.xml files of the registry folder
 * on disk and by the shared installation history file. Before a run, tests write registry values,
 * edit files in the Setup folder or install a chosen MSI version, which sends the setup into its
 * update, newer-version, legacy, reboot, running-program and failure paths.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace InstallationManagerSetup.Tests
{
    /// <summary>
    /// The setup's jobs: the real InstallationManagerSetup.exe run under Mono from a fresh setup folder
    /// (stubs/make-setup-folder.sh) with a registry of its own.
    /// </summary>
    public class SetupJobsTests
    {
        /// <summary>
        /// The main product's code: InstallImVersion builds MSIs with it, and the expected
        /// installed version is checked under it.
        /// </summary>
        private const string ImCode = "{5A3F1B8C-2D4E-4F60-8A1B-3C5D7E9F0A12}";
        /// <summary>
        /// Every product that an unattended install must leave recorded under Uninstall; the first
        /// one is ImCode.
        /// </summary>
        private static readonly string[] ProductCodes =
        {
            ImCode, "{0C6E2F7A-91B3-4D58-A2E4-6B7C8D9E0F13}", "{7D2B4E6F-8A0C-4E1D-93F5-A6B8C0D2E414}",
            "{9E4C6A8B-0D2F-4A3B-B5C7-D9E1F3A5B715}", "{2F8A0C2E-4B6D-4F7A-8C9E-0B1D3F5A7C16}"
        };
        /// <summary>
        /// This folder is in common application data, shared by all runs and tests rather than kept
        /// per test. So a run's log is found by comparing file lists, and history entries by
        /// counting lines.
        /// </summary>
        private static readonly string TorneTecData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "torneTec");
        private static readonly string LogDir = Path.Combine(TorneTecData, "D71E17C0-D641-4A0F-9AA3-2DFD600CB15D", "torneTecInstaller");
        private static readonly string HistoryFile = Path.Combine(TorneTecData, "InstallationHistory.log");
        private readonly string dir;

        public SetupJobsTests()
        {
            TestEnvironment.Init();
            this.dir = TestEnvironment.NewFolder();
            // Builds the setup folder; a nonzero exit fails the test in the constructor.
            Assert.Equal(0, TestEnvironment.Run("bash", $"\"{Path.Combine(TestEnvironment.RepoRoot, "stubs", "make-setup-folder.sh")}\" \"{this.dir}\""));
        }

        private string Registry
        {
            // The folder that MONO_REGISTRY_PATH points at, where Mono keeps each registry key as
            // a folder holding a values.xml file.
            get { return Path.Combine(this.dir, "registry"); }
        }

        private Process StartSetup(string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "InstallationManagerSetup.exe " + arguments);
            start.UseShellExecute = false;
            // The tests place Config.xml, programs.txt and SetupInfo.xml in this Setup folder,
            // which is also where the relative exe name is run from.
            start.WorkingDirectory = Path.Combine(this.dir, "Setup");
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = this.Registry;
            return Process.Start(start);
        }

        private int RunSetup(string arguments, out string log)
        {
            // Takes a snapshot of LogDir first. The run's log is the one file added, and Single
            // fails if none or more than one appeared.
            string[] before = Directory.Exists(LogDir) ? Directory.GetFiles(LogDir) : new string[0];
            using (Process setup = this.StartSetup(arguments))
            {
                // Waits at most 300000 ms, which is five minutes.
                Assert.True(setup.WaitForExit(300000), "The setup did not end.");
                log = TestEnvironment.ReadShared(Directory.GetFiles(LogDir).Except(before).Single());
                return setup.ExitCode;
            }
        }

        private string InstalledVersion(string productCode)
        {
            // Registry key folders are stored in lower case, so the path and the product code are
            // lowercased. A missing values.xml means the product is not installed, which gives
            // null.
            string values = Path.Combine(this.Registry, "LocalMachine", @"software/microsoft/windows/currentversion/uninstall", productCode.ToLowerInvariant(), "values.xml");
            return File.Exists(values) ? XDocument.Load(values).Root.Elements("value").Single(v => (string)v.Attribute("name") == "DisplayVersion").Value : null;
        }

        private void WriteRegistryValue(string key, string name, string value)
        {
            // Writes a values.xml that holds just this one string value, replacing any other
            // values of that key.
            string keyDir = Directory.CreateDirectory(Path.Combine(this.Registry, "LocalMachine", key.ToLowerInvariant())).FullName;
            new XElement("values", new XElement("value", new XAttribute("name", name), new XAttribute("type", "string"), value)).Save(Path.Combine(keyDir, "values.xml"));
        }

        private void InstallImVersion(string version)
        {
            string msi = TestEnvironment.BuildMsi(Path.Combine(this.dir, "im-" + version + ".msi"), ImCode.Trim('{', '}'), version);
            // Installs the MSI through msiexec.exe under Mono with the same registry folder, so
            // the setup under test sees that version as installed.
            Assert.Equal(0, TestEnvironment.Run("mono", $"msiexec.exe /i \"{msi}\" /quiet", Path.Combine(this.dir, "Setup"), this.Registry));
        }

        private static int HistoryLines()
        {
            // Counting lines lets a test tell whether its run appended to the history, even though
            // other runs write to the same file.
            return File.Exists(HistoryFile) ? File.ReadAllLines(HistoryFile).Length : 0;
        }

        [Fact]
        public void UnattendedInstall_InstallsEveryPackage()
        {
            int history = HistoryLines();

            Assert.Equal(0, this.RunSetup("--nogui", out string log));

            Assert.Contains("torneTec Installation Manager installation successful.", log);
            Assert.DoesNotContain(" Error!", log);
            Assert.Equal("25.2.100", this.InstalledVersion(ImCode));
            Assert.All(ProductCodes, code => Assert.NotNull(this.InstalledVersion(code)));
            Assert.True(File.Exists(Path.Combine(this.Registry, "LocalMachine", "software/microsoft/visualstudio/14.0/vc/runtimes/x86/values.xml")));
            Assert.True(File.Exists(Path.Combine(this.Registry, "LocalMachine", "software/microsoft/visualstudio/14.0/vc/runtimes/x64/values.xml")));
            Assert.True(File.Exists(Path.Combine(this.Registry, "LocalMachine", "software/wibu-systems/codemeter/values.xml")));
            Assert.True(Directory.Exists(Path.Combine(this.dir, "ProgramFiles", "dotnet", "shared", "Microsoft.WindowsDesktop.App", "8.0.11")));
            Assert.True(HistoryLines() > history);
            // The newest history line holds tab-separated fields: product name with version,
            // Setup, Install, and then the log folder.
            Assert.Contains("torneTec Installation Manager 25.2\tSetup\tInstall\t" + LogDir, File.ReadAllLines(HistoryFile).Last());
        }

        [Fact]
        public void SecondRun_Repairs_AndNoRepairSavesTheConfiguration()
        {
            Assert.Equal(0, this.RunSetup("--nogui", out _));
            // A second run with everything already installed takes the repair path and still exits
            // with 0.
            Assert.Equal(0, this.RunSetup("--nogui", out string repairLog));
            Assert.Contains("Same version of torneTec Installation Manager is already installed. Will be repaired.", repairLog);
            Assert.Contains("torneTec Installation Manager repaired successfully.", repairLog);

            // A unique name lets this run's backup be told apart from earlier backups in the
            // shared target folder.
            string name = "Test" + Guid.NewGuid().ToString("N");
            string target = Path.Combine(TorneTecData, "ConfigurationBackupTest");
            // The Target of Config.xml names a folder under the data folder. With --norepair, the
            // setup saves InstallationsConfiguration_<name>_*.xml there.
            new XElement("Configuration", new XAttribute("Name", name), new XAttribute("Description", "backup test"), new XAttribute("Target", "ConfigurationBackupTest"))
                .Save(Path.Combine(this.dir, "Setup", "Config.xml"));
            try
            {
                Assert.Equal(0, this.RunSetup("--nogui --norepair", out string noRepairLog));
                Assert.Contains("Same version of torneTec Installation Manager is already installed.", noRepairLog);
                Assert.DoesNotContain("Will be repaired", noRepairLog);
                string backup = Directory.GetFiles(target, "InstallationsConfiguration_" + name + "_*.xml").Single();
                Assert.Equal("backup test", (string)XDocument.Load(backup).Root.Attribute("Description"));
            }
            finally
            {
                // The backup folder lies outside the per-test folder, so it is removed here.
                Directory.Delete(target, true);
            }
        }

        [Fact]
        public void OlderInstallationManager_IsUpdated_NewerOneExits5()
        {
            // The setup's MSI has version 25.2.100, so with 25.1.0 installed this run updates the
            // product.
            this.InstallImVersion("25.1.0");
            Assert.Equal(0, this.RunSetup("--nogui", out string updateLog));
            Assert.Contains("Older version of torneTec Installation Manager is installed. Will be updated.", updateLog);
            Assert.Equal("25.2.100", this.InstalledVersion(ImCode));

            this.InstallImVersion("26.0.0");
            // With 26.0.0 installed the setup exits with 5 and leaves the newer version in place.
            Assert.Equal(5, this.RunSetup("--nogui", out string newerLog));
            Assert.Contains("A newer version of torneTec Installation Manager is already installed!", newerLog);
            Assert.Equal("26.0.0", this.InstalledVersion(ImCode));
        }

        [Fact]
        public void CodeMeter_FailuresExit1_AndAMissingSetupIsSkipped()
        {
            // The CodeMeter server path can't be read after the install
            this.WriteRegistryValue(@"SOFTWARE/WIBU-SYSTEMS/CodeMeter/Server/CurrentVersion", "Version", "8.20");
            // Exits with 1. The server key is then deleted so that the following runs do not hit
            // the same failure.
            Assert.Equal(1, this.RunSetup("--nogui", out _));
            Directory.Delete(Path.Combine(this.Registry, "LocalMachine", "software/wibu-systems/codemeter/server"), true);

            // Without that installer file the step is skipped and the run succeeds.
            File.Delete(Path.Combine(this.dir, "WibuKey", "CodeMeterRuntime.exe"));
            Assert.Equal(0, this.RunSetup("--nogui", out _));

            // A newer reduced CodeMeter MSI that Windows Installer refuses (no ProductName)
            string msi = TestEnvironment.BuildMsi(Path.Combine(this.dir, "WibuKey", "CodeMeterRuntime64Reduced.msi"), "CB303944-14EB-4097-95D6-04F235AC8609", "9.0.0");
            Assert.Equal(0, TestEnvironment.Run("msibuild", $"\"{msi}\" -q \"DELETE FROM Property WHERE Property = 'ProductName'\""));
            // The refused MSI shows up as exit code 1 with the combined error line in the log.
            Assert.Equal(1, this.RunSetup("--nogui", out string log));
            Assert.Contains("Errors while installing torneTec Installation Manager or required redistributables!", log);
        }

        [Fact]
        public void MissingInstallationManagerMsi_Exits1()
        {
            // Without the main MSI the setup stops and exits with 1.
            File.Delete(Path.Combine(this.dir, "InstallationManager", "DSInstallationManager.msi"));

            Assert.Equal(1, this.RunSetup("--nogui", out string log));
            Assert.Contains("Installation Manager msi file not found!", log);
        }

        [Fact]
        public void LegacyRelease_Exits7_UnlessAccepted()
        {
            string root = Path.Combine(this.dir, "LegacyRelease");
            // Sets up an older installation: an InstallationSetInstance.xml with Release 2016-B,
            // and an InstallationRoot value in the 32-bit registry view that points at it.
            Directory.CreateDirectory(Path.Combine(root, "InstallationSet", "Info"));
            File.WriteAllText(Path.Combine(root, "InstallationSet", "Info", "InstallationSetInstance.xml"), "<InstallationSetInstance Release=\"2016-B\" />");
            this.WriteRegistryValue(@"SOFTWARE/WOW6432Node/torneTec/InstallationInformation/InstallationInstances/Legacy", "InstallationRoot", root);

            // Exits with 7 and installs nothing; with --acceptlegacysw the same setup goes ahead.
            Assert.Equal(7, this.RunSetup("--nogui", out string log));
            Assert.Contains("This action needs explicit permission to continue.", log);
            Assert.Null(this.InstalledVersion(ImCode));

            Assert.Equal(0, this.RunSetup("--nogui --acceptlegacysw", out _));
            Assert.Equal("25.2.100", this.InstalledVersion(ImCode));
        }

        [Fact]
        public void RunningGuiProgram_Exits1_RunningGuilessProgramIsEnded()
        {
            string program = Path.Combine(this.dir, "imsetupjobtest");
            // Copies sleep under a test name, so a process with that name keeps running while the
            // setup checks programs.txt.
            File.Copy("/bin/sleep", program);
            // programs.txt lists the program with .exe, while the log names the process without
            // the extension.
            File.WriteAllText(Path.Combine(this.dir, "Setup", "programs.txt"), "[GUI]\nProgram=imsetupjobtest.exe\n[GUIless]\n");
            using (Process running = Process.Start(program, "300"))
            {
                try
                {
                    // A listed GUI program that is still running blocks the install with exit code
                    // 1.
                    Assert.Equal(1, this.RunSetup("--nogui", out string guiLog));
                    Assert.Contains("GUI process: \"imsetupjobtest\" is still running.", guiLog);

                    File.WriteAllText(Path.Combine(this.dir, "Setup", "programs.txt"), "[GUI]\n[GUIless]\nProgram=imsetupjobtest.exe\n");
                    // Listed under GUIless instead, the process is stopped by the setup, which
                    // then goes on. WaitForExit confirms that the process ended.
                    Assert.Equal(0, this.RunSetup("--nogui", out string guilessLog));
                    Assert.Contains("Stopping process: imsetupjobtest", guilessLog);
                    Assert.True(running.WaitForExit(10000));
                }
                finally
                {
                    // Kills the sleep process if the setup did not stop it, so it cannot outlive
                    // the test.
                    if (!running.HasExited)
                    {
                        running.Kill();
                    }
                }
            }
        }

        [Fact]
        public void PendingRestartAfterTheInstall_Exits7()
        {
            // A value under _PendingReboot marks a restart as pending. The install still
            // completes, but the setup exits with 7.
            this.WriteRegistryValue(@"Software/torneTec/_PendingReboot", "Test", "1");

            Assert.Equal(7, this.RunSetup("--nogui", out string log));
            Assert.Contains("Restart required to finish installation.", log);
            Assert.Equal("25.2.100", this.InstalledVersion(ImCode));
        }

        [Fact]
        public void PreRelease_IsAcceptedUnattended_AndNamedInTheHistory()
        {
            // PreRelease="1" makes the setup show its disclaimer. An unattended run accepts it by
            // itself, and the history line names the pre-release.
            File.WriteAllText(Path.Combine(this.dir, "Setup", "SetupInfo.xml"), "<SetupInfo PreRelease=\"1\" />");

            Assert.Equal(0, this.RunSetup("--nogui", out string log));
            Assert.Contains("PreRelease disclaimer accepted by setup caused by using 'nogui' parameter.", log);
            Assert.Contains("torneTec Installation Manager 25.2 (PreRelease ", File.ReadAllLines(HistoryFile).Last());
        }

        [Fact]
        public void GuiInstall_RunsThroughWelcomeAndProgressDialog()
        {
            // Same log comparison as RunSetup, but the log has to be polled because the setup
            // keeps running with its window open.
            string[] before = Directory.Exists(LogDir) ? Directory.GetFiles(LogDir) : new string[0];
            using (Process setup = this.StartSetup(string.Empty))
            {
                try
                {
                    // The Install button, then, once the installation is ready, the same button as Close
                    Assert.Equal(0, TestEnvironment.Run("xdotool", "search --sync --name \"^torneTec Installation Manager Setup$\" mousemove --window %1 362 269 sleep 1 click 1"));
                    string log = string.Empty;
                    // Polls every 500 ms, up to 600 times (five minutes), until the log contains
                    // INSTALLER_GLOBALRETURN. SingleOrDefault gives null until the log file
                    // exists.
                    for (int i = 0; i < 600 && !log.Contains("INSTALLER_GLOBALRETURN"); i++)
                    {
                        Thread.Sleep(500);
                        string file = Directory.GetFiles(LogDir).Except(before).SingleOrDefault();
                        log = file == null ? string.Empty : TestEnvironment.ReadShared(file);
                    }
                    Assert.Contains("INSTALLER_GLOBALRETURN: 0", log);
                    // No --sync here, since the window is already there; this click closes it.
                    Assert.Equal(0, TestEnvironment.Run("xdotool", "search --name \"^torneTec Installation Manager Setup$\" mousemove --window %1 362 269 sleep 1 click 1"));
                    // Allows 60 seconds for the window to close after the click.
                    Assert.True(setup.WaitForExit(60000), "The setup did not close.");

                    log = TestEnvironment.ReadShared(Directory.GetFiles(LogDir).Except(before).Single());
                    Assert.Contains("torneTec Installation Manager installation successful.", log);
                    Assert.DoesNotContain(" Error!", log);
                    Assert.All(ProductCodes, code => Assert.NotNull(this.InstalledVersion(code)));
                }
                finally
                {
                    // Kills the setup if a failed assertion left it running.
                    if (!setup.HasExited)
                    {
                        setup.Kill();
                    }
                }
            }
        }
    }
}
