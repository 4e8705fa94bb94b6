/*
 * Checks three static helpers directly: the reboot marker written by RebootRequired and read by
 * PendingRebootCheck, the cutoff check for old releases, and running a command while capturing its
 * exit code and output.
 */
using System.IO;
using Microsoft.Win32;
using torneTec.SetupGen.Helpers;
using Xunit;

namespace InstallationManagerSetup.Tests
{
    public class SetupHelpersTests
    {
        public SetupHelpersTests()
        {
            TestEnvironment.Init();
        }

        [Fact]
        public void RebootRequired_IsSeenByPendingRebootCheck()
        {
            Assert.False(Helpers.PendingRebootCheck(null));
            // Writes the marker under the _PendingReboot key in HKLM. The finally block removes it
            // so that later tests start with no pending reboot.
            RebootRequired.SetIsPrevRebootRequired();
            try
            {
                Assert.True(Helpers.PendingRebootCheck(null));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\torneTec\_PendingReboot");
            }
        }

        [Fact]
        public void CheckOldReleases_StopsForReleasesBefore2017B_UnlessAccepted()
        {
            // With the cutoff 2017-B, a list containing 2016-B returns true, and the second
            // argument set to true turns that into false. Releases at or after the cutoff return
            // false.
            Assert.True(Helpers.CheckOldReleases(true, false, new[] { "2021-A", "2016-B" }, "2017-B"));
            Assert.False(Helpers.CheckOldReleases(true, true, new[] { "2016-B" }, "2017-B"));
            Assert.False(Helpers.CheckOldReleases(true, false, new[] { "2017-B", "2024-A" }, "2017-B"));
        }

        [Fact]
        public void ExecuteCommandEx_ReturnsExitCodeAndOutput()
        {
            // Runs /bin/sh, so this test needs a Unix shell. Both the exit code 3 and the echoed
            // text come back.
            int exitCode = Helpers.ExecuteCommandEx(new FileInfo("/bin/sh"), "-c \"echo hello from the command; exit 3\"", true, out string output);

            Assert.Equal(3, exitCode);
            Assert.Contains("hello from the command", output);
        }
    }
}
