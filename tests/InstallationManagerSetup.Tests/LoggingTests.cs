/*
 * Exercises the logging library against real files, each test in its own new folder. Each test
 * sets up a logger, logs some messages, reads the written file back through
 * TestEnvironment.ReadShared and checks which text is present and which is absent. Logger.Instance
 * is one object shared by all tests, so each test that uses it calls Init with its own file before
 * it logs anything.
 */
using System;
using System.IO;
using System.Linq;
using NLog;
using Tornetec.SetupGen.Logging;
using Xunit;
using Logger = Tornetec.SetupGen.Logging.Logger;

namespace InstallationManagerSetup.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for every test, so each test gets its own
        /// folder and files.
        /// </summary>
        private readonly string folder;

        public LoggingTests()
        {
            TestEnvironment.Init();
            this.folder = TestEnvironment.NewFolder();
        }

        [Fact]
        public void Logger_WritesLevelsFromTheSetLevel_AndLog4JEventsToTheXmlFile()
        {
            string log = Path.Combine(this.folder, "logger.log");
            string xml = Path.Combine(this.folder, "logger.xml");
            // Turns on two outputs: the plain log and log4j XML events under the logger name
            // LoggerTest. The first two assertions show that the default level of the plain log
            // lies above Trace and at or below Info.
            Logger.Instance.Init(Modes.File | Modes.XmlFile, log, "LoggerTest", xml);

            Logger.Instance.LogTraceMessage("trace below info");
            Logger.Instance.LogInfoMessage(42, "info passes");
            // Raises only the File output to Error. The XmlFile output keeps its level, which is
            // why the warning below is missing from the plain log but still reaches the XML file.
            Logger.Instance.SetLoglevel(Modes.File, LogLevel.Error);
            Logger.Instance.LogWarningMessage("warning below error");
            Logger.Instance.LogErrorMessage("error passes");

            string text = TestEnvironment.ReadShared(log);
            Assert.DoesNotContain("trace below info", text);
            // Plain-log fields are tab separated, and the event id 42 given to LogInfoMessage
            // comes before the level name and the message.
            Assert.Contains("42\tInfo\tinfo passes", text);
            Assert.DoesNotContain("warning below error", text);
            Assert.Contains("Error\terror passes", text);
            string events = TestEnvironment.ReadShared(xml);
            // The name passed to Init becomes the logger attribute, and Warning maps to the log4j
            // level WARN.
            Assert.Contains("<log4j:event logger=\"LoggerTest\" level=\"WARN\"", events);
            Assert.Contains("<log4j:message>warning below error</log4j:message>", events);
        }

        [Fact]
        public void LoggerNonSingleton_SetNewLoggingFile_SendsLaterMessagesToTheNewFile_AndAnotherInstanceKeepsItsOwn()
        {
            string first = Path.Combine(this.folder, "first.log");
            string second = Path.Combine(this.folder, "second.log");
            LoggerNonSingleton logger = new LoggerNonSingleton();
            // Only the File output is on, so the XML path argument is null.
            logger.Init(Modes.File, first, "NonSingletonTest", null);

            logger.LogInfoMessage("before redirect");
            // Redirects this instance only: the earlier line stays in first, and nothing logged
            // after this point is added there.
            logger.SetNewLoggingFile(second);
            logger.LogInfoMessage("after redirect");

            Assert.Contains("before redirect", TestEnvironment.ReadShared(first));
            Assert.DoesNotContain("after redirect", TestEnvironment.ReadShared(first));
            Assert.Contains("after redirect", TestEnvironment.ReadShared(second));

            string third = Path.Combine(this.folder, "third.log");
            // A second instance gets its own file but logs nothing. The assertions check that it
            // neither moves the first instance's output nor creates third.log.
            new LoggerNonSingleton().Init(Modes.File, third, "OtherNonSingletonTest", null);
            logger.LogInfoMessage("after another instance");
            Assert.Contains("after another instance", TestEnvironment.ReadShared(second));
            Assert.False(File.Exists(third));
        }

        [Fact]
        public void ArchiveLogger_WritesTabSeparatedDateCategoryLevelMessage_ToItsOwnFile()
        {
            string file = Path.Combine(this.folder, "archive.log");
            // A second ArchiveLogger with another file and name is open at the same time, so the
            // test also checks that the message reaches archive.log alone and only once.
            using (ArchiveLogger logger = new ArchiveLogger(file, Path.Combine(this.folder, "archive.{#}.log"), "ArchiveTest"))
            using (new ArchiveLogger(Path.Combine(this.folder, "other.log"), Path.Combine(this.folder, "other.{#}.log"), "OtherArchiveTest"))
            {
                logger.LogWarnMessageWithCategory("archived message", "Setup");
            }
            // Called after both loggers are disposed, so that any pending writes are in the file
            // before it is read.
            LogManager.Flush();

            // The whole file is read as one line: trailing newlines are trimmed, then it is split
            // on tabs. A second line would change the column count and fail the Equal below. The
            // expected layout is date, category, level, message, and then an empty field after a
            // trailing tab.
            string[] columns = TestEnvironment.ReadShared(file).TrimEnd('\r', '\n').Split('\t');
            Assert.True(DateTime.TryParse(columns[0], out _), columns[0]);
            Assert.Equal(new[] { "Setup", "WARN", "archived message", "" }, columns.Skip(1).ToArray());
        }

        [Fact]
        public void LogApplication_LogsTheAddinVersions_AndThrowsForAMissingFile()
        {
            string log = Path.Combine(this.folder, "application.log");
            string complete = Path.Combine(this.folder, "complete.xml");
            string partial = Path.Combine(this.folder, "partial.xml");
            File.WriteAllText(complete, "<PackageDB AddinAssemblyVersion=\"25.2.0.0\" AddinFileVersion=\"25.2.0.17\" />");
            // This file has AddinAssemblyVersion but no AddinFileVersion.
            File.WriteAllText(partial, "<PackageDB AddinAssemblyVersion=\"24.1.0.0\" />");
            Logger.Instance.Init(Modes.File, log, "LogApplicationTest", null);

            LogApplication.LogPackageDbCreationVersions(complete, Logger.Instance);
            LogApplication.LogPackageDbCreationVersions(partial, Logger.Instance);

            string text = TestEnvironment.ReadShared(log);
            Assert.Contains("PackageDB has been created with Add-in 25.2.0.0\tFile version: 25.2.0.17.", text);
            Assert.DoesNotContain("24.1.0.0", text);
            // A missing file raises LoggingException rather than being skipped.
            Assert.Throws<LoggingException>(() => LogApplication.LogPackageDbCreationVersions(Path.Combine(this.folder, "missing.xml"), Logger.Instance));
        }

        [Fact]
        public void IniFileHandler_ReadsRepeatedKeys_WritesThemBack_AndRefusesBadLines()
        {
            IniFileHandler ini = new IniFileHandler();
            // The input has a ';' comment, spaces around '=', a repeated key and a blank line.
            // FromString returns true, and both Program values are kept in their order.
            Assert.True(ini.FromString("; comment\n[GUI]\nProgram = a.exe\nProgram=b.exe\n\n[GUIless]\nProgram=c.exe\n", null));
            Assert.Equal(new[] { "a.exe", "b.exe" }, ini.GetSection("GUI").AllSettings("Program"));

            string file = Path.Combine(this.folder, "programs.txt");
            // Round trip: after the file is written and read again, the repeated key still gives
            // both values and the other section is unchanged.
            ini.WriteFile(file, null);
            IniFileHandler reread = new IniFileHandler();
            Assert.True(reread.ReadFile(file, null));
            Assert.Equal(new[] { "a.exe", "b.exe" }, reread.GetSection("GUI").AllSettings("Program"));
            Assert.Equal("c.exe", reread.GetSection("GUIless").Setting("Program"));

            // Both inputs are refused: a line with no '=', and a key that comes before any section
            // header. FromString returns false for each.
            Assert.False(new IniFileHandler().FromString("[GUI]\nProgram a.exe\n", null));
            Assert.False(new IniFileHandler().FromString("Program=a.exe\n[GUI]\n", null));
        }
    }
}
