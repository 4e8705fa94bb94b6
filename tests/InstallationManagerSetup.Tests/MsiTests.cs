/*
 * Tests InternalMSIHelper and Helpers.CheckForInstallationManager against MSI files that
 * TestEnvironment.BuildMsi builds for each test. The registry's Uninstall key serves as the record
 * of what is installed. All tests share one product code, so the constructor first deletes that
 * product's key. MarkInstalled simulates an installation by writing only DisplayVersion there.
 * Each test then checks what the helpers return or what they leave in the registry.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace InstallationManagerSetup.Tests
{
    /// <summary>
    /// InternalMSIHelper and Helpers with the Windows Installer stand-in beside them.
    /// </summary>
    public class MsiTests
    {
        /// <summary>
        /// The trailing backslash lets a product code be appended directly.
        /// </summary>
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        /// <summary>
        /// Used with braces for the registry and GetMsiProductCodeProperty, and without braces when
        /// passed to BuildMsi.
        /// </summary>
        private const string Code = "{6B1E3C5A-7D9F-4B2C-8E4A-1C3E5A7B9D20}";
        private readonly string folder;

        public MsiTests()
        {
            TestEnvironment.Init();
            this.folder = TestEnvironment.NewFolder();
            // Clears anything an earlier test left for this product. The false argument means no
            // exception is thrown when the key is absent.
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey + Code, false);
        }

        private string Msi(string version)
        {
            // Each version gets its own subfolder, so several files named Product.msi can exist in
            // one folder.
            return TestEnvironment.BuildMsi(Path.Combine(this.folder, version, "Product.msi"), Code.Trim('{', '}'), version);
        }

        private static void MarkInstalled(string version)
        {
            // CreateSubKey opens an existing key, so a second call overwrites DisplayVersion in
            // the same product entry.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey + Code))
            {
                key.SetValue("DisplayVersion", version);
            }
        }

        [Fact]
        public void MsiProperties_AreReadFromTheFile()
        {
            string msi = this.Msi("1.2.3");

            Assert.Equal("1.2.3", InternalMSIHelper.GetMsiProductVersionProperty(msi));
            Assert.Equal(Code, InternalMSIHelper.GetMsiProductCodeProperty(msi));
            // GetMsiProperty reads any property by name; this timestamp is the one BuildMsi writes
            // into the file.
            Assert.Equal("2025-01-31_12-00", InternalMSIHelper.GetMsiProperty(msi, "CreationTimestamp"));
        }

        [Fact]
        public void InstallSingleMSIFile_InstallsAProductThatIsNotInstalled()
        {
            // The last argument is false, but the product is absent, so it is installed anyway,
            // and the recorded version comes from the MSI.
            Assert.Equal(0, new InternalMSIHelper().InstallSingleMSIFile(this.Msi("1.0.0"), null, false));
            Assert.Equal("1.0.0", InternalMSIHelper.GetInstalledProductVersion(Code));
        }

        [Fact]
        public void InstallSingleMSIFile_RepairsTheSameVersionWhenForced()
        {
            string msi = this.Msi("1.0.0");
            MarkInstalled("1.0.0");

            // The same version is installed and the last argument is true, so the install runs
            // again. It writes DisplayName, which MarkInstalled never sets.
            Assert.Equal(0, new InternalMSIHelper().InstallSingleMSIFile(msi, null, true));
            Assert.Equal("Test Product", Registry.LocalMachine.OpenSubKey(UninstallKey + Code).GetValue("DisplayName"));
        }

        [Fact]
        public void InstallSingleMSIFile_UpdatesAnOlderVersion_AndLeavesANewerOne()
        {
            string msi = this.Msi("1.1.0");
            MarkInstalled("1.0.0");
            // Installed 1.0.0 is older than the MSI's 1.1.0, so it is replaced.
            Assert.Equal(0, new InternalMSIHelper().InstallSingleMSIFile(msi, null, true));
            Assert.Equal("1.1.0", InternalMSIHelper.GetInstalledProductVersion(Code));

            MarkInstalled("2.0.0");
            // Installed 2.0.0 is newer than the MSI, so it is left as it is, and the call still
            // returns 0.
            Assert.Equal(0, new InternalMSIHelper().InstallSingleMSIFile(msi, null, true));
            Assert.Equal("2.0.0", InternalMSIHelper.GetInstalledProductVersion(Code));
        }

        [Fact]
        public void InstallSingleMSIFile_TreatsADifferentFourthFieldAsTheSameVersion()
        {
            MarkInstalled("1.1.0.5");

            Assert.Equal(0, new InternalMSIHelper().InstallSingleMSIFile(this.Msi("1.1.0.9"), null, false));
            Assert.Equal("1.1.0.5", InternalMSIHelper.GetInstalledProductVersion(Code));
        }

        [Fact]
        public void InstallSingleMSIFile_ReturnsAnErrorForAMissingFile()
        {
            // A missing file gives -1 instead of an exception.
            Assert.Equal(-1, new InternalMSIHelper().InstallSingleMSIFile(Path.Combine(this.folder, "missing.msi"), null, false));
        }

        [Fact]
        public void CheckForInstallationManager_ComparesTheMsiWithTheInstalledVersion()
        {
            // Return codes as traced here: -1 when the folder has no
            // InstallationManager/DSInstallationManager.msi, 0 when the product is not installed,
            // 1 for the same version, 2 for an older installed version and 3 for a newer one.
            Assert.Equal(-1, Helpers.CheckForInstallationManager(this.folder));

            TestEnvironment.BuildMsi(Path.Combine(this.folder, "InstallationManager", "DSInstallationManager.msi"), Code.Trim('{', '}'), "25.2.100");
            Assert.Equal(0, Helpers.CheckForInstallationManager(this.folder));
            MarkInstalled("25.2.100");
            Assert.Equal(1, Helpers.CheckForInstallationManager(this.folder));
            MarkInstalled("25.1.0");
            Assert.Equal(2, Helpers.CheckForInstallationManager(this.folder));
            MarkInstalled("26.0.0");
            Assert.Equal(3, Helpers.CheckForInstallationManager(this.folder));
            // No false argument here, because MarkInstalled has just created the key.
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey + Code);
        }
    }
}
