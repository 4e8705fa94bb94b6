/*
 * Wraps a private NLog factory that writes each event as a tab-separated row to one file, which
 * NLog rolls into numbered archives every Sunday. Either constructor resolves the path, builds the
 * file target, rule and five-column layout, activates that configuration and only then fetches the
 * named logger. Most Log methods then build a LogEventInfo at a fixed level, may attach the
 * category property that the Category column reads, and pass it to that logger. Empty text or
 * missing format arguments are dropped silently instead of raising, and Dispose releases the file
 * target.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;
using System.Text;

using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Layouts;
using Config = NLog.Config;

namespace Tornetec.SetupGen.Logging
{
    public class ArchiveLogger : IDisposable
    {
        /// <summary>
        /// Event property key written by the WithCategory methods and read by the Category column
        /// layout; both sides must use this same string or the column stays empty.
        /// </summary>
        private const string DsCategoryName = "DsCategory";
        /// <summary>
        /// Static, so it is shared by every instance; GetFullStackTrace is the only place that
        /// locks it.
        /// </summary>
        private static readonly Object LockObject = new Object();

        /// <summary>
        /// A private factory, so this configuration leaves NLog's global LogManager setup untouched
        /// and each instance keeps its own target.
        /// </summary>
        private LogFactory logFactory = new LogFactory();
        private NLog.Config.LoggingConfiguration logConfig = null;
        private FileTarget targetFile = null;
        private LoggingRule logRuleFile = null;
        private NLog.Logger logger = null;

        #region Construction

        /// <summary>
        /// Writes every level from Trace upward. Throws ArgumentException for a null or empty
        /// fileName or className.
        /// </summary>
        public ArchiveLogger(string fileName, string archivePattern, string className)
        {
            if (String.IsNullOrEmpty(fileName)) { throw new ArgumentException("The parameter fileName must not be null or empty."); }
            if (String.IsNullOrEmpty(className)) { throw new System.ArgumentException("The parameter className must not be null or empty."); }
            FileInfo fi = new FileInfo(fileName);
            // When FileInfo yields no directory name, the bare name is placed under the user's
            // temp folder; otherwise any missing directory is created and the fully resolved path
            // is used.
            if (String.IsNullOrEmpty(fi.DirectoryName))
            {
                this.LogFileName = Path.Combine(Path.GetTempPath(),fileName);
            }
            else
            {
                if (fi.Directory != null && !fi.Directory.Exists) { fi.Directory.Create(); }
                this.LogFileName = fi.FullName;
            }
            // The constructor argument becomes the target's name; the path the target writes to is
            // assigned separately to FileName below.
            targetFile = new FileTarget(this.LogFileName);
            logConfig = new LoggingConfiguration(logFactory);
            MinimumLevel = LogLevel.Trace;
            // The "*" pattern matches every logger name, so the level is the only filter: events
            // below MinimumLevel are discarded.
            logRuleFile = new LoggingRule("*", this.MinimumLevel, targetFile);
            logConfig.LoggingRules.Add(logRuleFile);
            logConfig.AddTarget(targetFile);
            // Rolls the file over weekly on Sunday; with Rolling numbering the newest archive
            // takes index 0 in archivePattern and older archives shift up by one.
            targetFile.ArchiveEvery = FileArchivePeriod.Sunday;
            targetFile.ArchiveNumbering = ArchiveNumberingMode.Rolling;
            targetFile.ArchiveFileName = archivePattern;
            targetFile.FileName = this.LogFileName;
            // Rows are tab-separated with no header line, in the order the columns are added
            // below; e.g. an Info event with category "Setup" yields date, Setup, INFO, text and
            // an empty last column when no exception is attached.
            CsvLayout layout = new CsvLayout { Delimiter = CsvColumnDelimiterMode.Tab, WithHeader = false };
            CsvColumn dateCol = new CsvColumn("Date", new SimpleLayout("${longdate}"));
            // Reads the DsCategory event property; events logged without it leave this column
            // empty.
            CsvColumn cateCol = new CsvColumn("Category", new SimpleLayout("${event-context:item=" + DsCategoryName + "}"));
            CsvColumn typeCol = new CsvColumn("Level", new SimpleLayout("${level:uppercase=true}"));
            CsvColumn messageCol = new CsvColumn("Message", new SimpleLayout("${message}"));
            CsvColumn exceptCol = new CsvColumn("Exception", new SimpleLayout("${exception:format=ToString}"));
            layout.Columns.Add(dateCol);
            layout.Columns.Add(cateCol);
            layout.Columns.Add(typeCol);
            layout.Columns.Add(messageCol);
            layout.Columns.Add(exceptCol);
            targetFile.Layout = layout;
            // Assigning the configuration activates it, so this comes after the target and layout
            // are complete, and the logger is taken from the factory only afterwards.
            logFactory.Configuration = logConfig;
            this.logger = logFactory.GetLogger(className);
        }

        /// <summary>
        /// Same setup as the other constructor except that the level threshold comes from
        /// minimumLevel; e.g. LogLevel.Warn makes the Info, Debug and Trace methods write nothing.
        /// </summary>
        public ArchiveLogger(LogLevel minimumLevel, string fileName, string archivePattern, string className)
        {
            if (String.IsNullOrEmpty(fileName)) { throw new ArgumentException("The parameter fileName must not be null or empty."); }
            FileInfo fi = new FileInfo(fileName);
            if (String.IsNullOrEmpty(fi.DirectoryName))
            {
                this.LogFileName = Path.Combine(Path.GetTempPath(), fileName);
            }
            else
            {
                if (fi.Directory != null && !fi.Directory.Exists) { fi.Directory.Create(); }
                this.LogFileName = fi.FullName;
            }
            targetFile = new FileTarget(this.LogFileName);
            logConfig = new LoggingConfiguration(logFactory);
            MinimumLevel = minimumLevel;
            logRuleFile = new LoggingRule("*", this.MinimumLevel, targetFile);
            logConfig.LoggingRules.Add(logRuleFile);
            logConfig.AddTarget(targetFile);
            targetFile.ArchiveEvery = FileArchivePeriod.Sunday;
            targetFile.ArchiveNumbering = ArchiveNumberingMode.Rolling;
            targetFile.ArchiveFileName = archivePattern;
            targetFile.FileName = this.LogFileName;
            CsvLayout layout = new CsvLayout { Delimiter = CsvColumnDelimiterMode.Tab, WithHeader = false };
            CsvColumn dateCol = new CsvColumn("Date", new SimpleLayout("${longdate}"));
            CsvColumn cateCol = new CsvColumn("Category", new SimpleLayout("${event-context:item=" + DsCategoryName + "}"));
            CsvColumn typeCol = new CsvColumn("Level", new SimpleLayout("${level:uppercase=true}"));
            CsvColumn messageCol = new CsvColumn("Message", new SimpleLayout("${message}"));
            CsvColumn exceptCol = new CsvColumn("Exception", new SimpleLayout("${exception:format=ToString}"));
            layout.Columns.Add(dateCol);
            layout.Columns.Add(cateCol);
            layout.Columns.Add(typeCol);
            layout.Columns.Add(messageCol);
            layout.Columns.Add(exceptCol);
            targetFile.Layout = layout;
            logFactory.Configuration = logConfig;
            this.logger = logFactory.GetLogger(className);
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Disposing the target closes its file; clearing the field makes a second Dispose call do
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (targetFile != null) { targetFile.Dispose(); targetFile = null; }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Absolute path the target writes to, set once in the constructor.
        /// </summary>
        private string LogFileName { get; set; }

        private LogLevel MinimumLevel { get; set; }
        #endregion

        #region Public Methods

        #region Int
        /// <summary>
        /// Null or empty text is ignored without writing anything; the event carries this
        /// instance's logger name and no category.
        /// </summary>
        public void LogInfoMessage(string mytext)
        {
            if (String.IsNullOrEmpty(mytext)) { return; }
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            this.logger.Log(theEvent);
        }

        /// <summary>
        /// Unlike the other WithCategory methods, the category is added even when null or empty,
        /// which still renders as an empty Category column.
        /// </summary>
        public void LogInfoMessageWithCategory(string mytext, string category)
        {
            if (String.IsNullOrEmpty(mytext)) { return; }
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            theEvent.Properties.Add(DsCategoryName, category);
            this.logger.Log(theEvent);
        }

        /// <summary>
        /// Skips when format is empty or arg0 is null; String.Format throws FormatException if
        /// format refers to an index above {0}. A call such as LogInfoMessage("x {0}", null) binds
        /// to the params overload instead, because object[] is the more specific match, and returns
        /// there since args is null.
        /// </summary>
        public void LogInfoMessage(string format, object arg0)
        {
            if (String.IsNullOrEmpty(format) || arg0 == null) { return; }
            string mytext = String.Format(format, arg0);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            this.logger.Log(theEvent);
        }

        /// <summary>
        /// Skips only when the array itself is null; null elements inside it format as empty text,
        /// e.g. ("{0}-{1}", "a", null) writes "a-".
        /// </summary>
        public void LogInfoMessage(string format, params object[] args)
        {
            if (String.IsNullOrEmpty(format) || args == null) { return; }
            string mytext = String.Format(format, args);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            this.logger.Log(theEvent);
        }

        public void LogErrorMessage(string mytext)
        {
            if (String.IsNullOrEmpty(mytext)) { return; }
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            this.logger.Log(theEvent);
        }

        public void LogErrorMessage(string format, object arg0)
        {
            if (String.IsNullOrEmpty(format) || arg0 == null) { return; }
            string mytext = String.Format(format, arg0);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            this.logger.Log(theEvent);
        }

        public void LogErrorMessage(string format, params object[] args)
        {
            if (String.IsNullOrEmpty(format) || args == null) { return; }
            string mytext = String.Format(format, args);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            this.logger.Log(theEvent);
        }

        /// <summary>
        /// An empty category is left out of the event, so the Category column stays blank.
        /// </summary>
        public void LogErrorMessageWithCategory(string mytext, string category)
        {
            if (String.IsNullOrEmpty(mytext)) { return; }
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            if (!String.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add(DsCategoryName, category);
            }
            this.logger.Log(theEvent);
        }

        public void LogWarningMessage(string mytext)
        {
            if (String.IsNullOrEmpty(mytext)) { return; }
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Warn, this.logger.Name, mytext);
            this.logger.Log(theEvent);
        }

        public void LogWarnMessageWithCategory(string mytext, string category)
        {
            if (String.IsNullOrEmpty(mytext)) { return; }
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Warn, this.logger.Name, mytext);
            if (!String.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add(DsCategoryName, category);
            }
            this.logger.Log(theEvent);
        }

        public void LogWarningMessage(string format, object arg0)
        {
            if (String.IsNullOrEmpty(format) || arg0 == null) { return; }
            string mytext = String.Format(format, arg0);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Warn, this.logger.Name, mytext);
            this.logger.Log(theEvent);
        }

        public void LogWarningMessage(string format, params object[] args)
        {
            if (String.IsNullOrEmpty(format) || args == null) { return; }
            string mytext = String.Format(format, args);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Warn, this.logger.Name, mytext);
            this.logger.Log(theEvent);
        }

        public void LogTraceMessage(string mytext)
        {
            if (String.IsNullOrEmpty(mytext)) { return; }
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            this.logger.Log(theEvent);
        }

        public void LogTraceMessage(string format, object arg0)
        {
            if (String.IsNullOrEmpty(format) || arg0 == null) { return; }
            string mytext = String.Format(format, arg0);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            this.logger.Log(theEvent);
        }

        public void LogTraceMessage(string format, params object[] args)
        {
            if (String.IsNullOrEmpty(format) || args == null) { return; }
            string mytext = String.Format(format, args);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            this.logger.Log(theEvent);
        }

        public void LogTraceMessageWithCategory(string mytext, string category)
        {
            if (String.IsNullOrEmpty(mytext)) { return; }
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            if (!String.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add(DsCategoryName, category);
            }
            this.logger.Log(theEvent);
        }

        /// <summary>
        /// Bypasses the empty-text checks the other methods apply, producing a row whose Message
        /// column is empty but whose date and INFO level are still written.
        /// </summary>
        public void LogEmptyLine()
        {
            this.logger.Info(String.Empty);
        }

        public void LogDebugMessage(string mytext)
        {
            if (String.IsNullOrEmpty(mytext)) { return; }
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            this.logger.Log(theEvent);
        }

        public void LogDebugMessage(string format, object arg0)
        {
            if (String.IsNullOrEmpty(format) || arg0 == null) { return; }
            string mytext = String.Format(format, arg0);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            this.logger.Log(theEvent);
        }

        public void LogDebugMessage(string format, params object[] args)
        {
            if (String.IsNullOrEmpty(format) || args == null) { return; }
            string mytext = String.Format(format, args);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            this.logger.Log(theEvent);
        }

        public void LogDebugMessageWithCategory(string mytext, string category)
        {
            if (String.IsNullOrEmpty(mytext)) { return; }
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            if (!String.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add(DsCategoryName, category);
            }
            this.logger.Log(theEvent);
        }

        public void LogFatalMessage(string mytext)
        {
            if (String.IsNullOrEmpty(mytext)) { return; }
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            this.logger.Log(theEvent);
        }

        public void LogFatalMessage(string format, object arg0)
        {
            if (String.IsNullOrEmpty(format) || arg0 == null) { return; }
            string mytext = String.Format(format, arg0);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            this.logger.Log(theEvent);
        }

        public void LogFatalMessage(string format, params object[] args)
        {
            if (String.IsNullOrEmpty(format) || args == null) { return; }
            string mytext = String.Format(format, args);
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            this.logger.Log(theEvent);
        }

        public void LogFatalMessageWithCategory(string mytext, string category)
        {
            if (String.IsNullOrEmpty(mytext)) { return; }
            LogEventInfo theEvent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            if (!String.IsNullOrEmpty(category))
            {
                theEvent.Properties.Add(DsCategoryName, category);
            }
            this.logger.Log(theEvent);
        }

        /// <summary>
        /// Returns text instead of logging it. Each inner exception, up to 50 levels deep, is
        /// prepended as a newline, its message in brackets, a newline and its stack trace, so the
        /// deepest exception comes first and the outer stack trace last. For ex with inner A whose
        /// inner is B the result reads [B], B's stack, [A], A's stack, then ex's stack; the outer
        /// exception's own message is not included.
        /// </summary>
        public string GetFullStackTrace(Exception ex)
        {
            if (ex == null) { return "Error calling FullStackTrace: parameter must not be null."; }
            int counter = 0;
            Exception temp = ex.InnerException;
            // A null outer stack trace, as on an exception that was never thrown, leaves the
            // builder empty to start with.
            StringBuilder result = new StringBuilder(ex.StackTrace);
            lock (LockObject)
            {
                // The counter caps the walk at 50 inner exceptions, which bounds the output for
                // very deep chains.
                while (temp != null && 50 > counter)
                {
                    result.Insert(0, temp.StackTrace);
                    result.Insert(0, Environment.NewLine);
                    result.Insert(0, "]");
                    result.Insert(0, temp.Message);
                    result.Insert(0, " [");
                    result.Insert(0, Environment.NewLine);
                    temp = temp.InnerException;
                    counter++;
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// ex must not be null, since its Message is read before logging; the exception itself
        /// reaches the Exception column through format=ToString.
        /// </summary>
        public void LogErrorException(Exception ex)
        {
            this.logger.Log(LogLevel.Error, ex, ex.Message);
        }
        #endregion

        #endregion
    }
}
