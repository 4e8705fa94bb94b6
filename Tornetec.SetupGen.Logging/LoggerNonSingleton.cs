/*
 * Wraps a private NLog LogFactory so each instance builds its own configuration of console,
 * plain-text file and XML file targets, chosen by a Modes flag set. One of the Init overloads or
 * InitXml must run first: they create the targets, attach one catch-all rule per target at the
 * current MinimumLevel, assign the configuration and fetch the named logger that the Log methods
 * write through. Most Log methods build a LogEventInfo at a fixed level, optionally tag it with a
 * MessageId and a DsCategory property, and return without logging when the text or format is
 * empty. SetNewLoggingFile redirects the file target at run time, and Dispose releases the
 * targets.
 */
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using NLog.Targets.Wrappers;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Tornetec.SetupGen.Logging
{
    public class LoggerNonSingleton : IDisposable
    {
        /// <summary>
        /// Property key under which the message id is stored; the console and file layouts read it
        /// back through ${event-context:item=MessageId}, so renaming this string drops the id from
        /// their output.
        /// </summary>
        private const string MessageId = "MessageId";

        /// <summary>
        /// Static, so it is shared by every instance: SetNewLoggingFile and GetFullStackTrace
        /// called on different loggers wait on the same lock.
        /// </summary>
        private static readonly object LockObject = new object();

        /// <summary>
        /// A private factory rather than NLog's global LogManager, so configuring this instance
        /// leaves the global configuration untouched.
        /// </summary>
        private readonly LogFactory logFactory = new LogFactory();
        /// <summary>
        /// Built once against logFactory; the Enable methods add targets and rules to it, and Init
        /// hands it to the factory only after they have run.
        /// </summary>
        private readonly LoggingConfiguration logConfig;
        /// <summary>
        /// Each target and rule below stays null until its matching Enable method runs, which is
        /// why Dispose uses null checks.
        /// </summary>
        private ColoredConsoleTarget targetConsole;
        private FileTarget targetFile;
        private FileTarget targetXmlFile;
        private LoggingRule logRuleConsole;
        private LoggingRule logRuleFile;
        private LoggingRule logRuleXml;

        /// <summary>
        /// Null until Init or InitXml runs; every Log method dereferences it, so logging before
        /// initialization throws NullReferenceException.
        /// </summary>
        private NLog.Logger logger;

        public LoggerNonSingleton()
        {
            logConfig = new LoggingConfiguration(logFactory);
            // With Info as the default, each rule filters out Trace and Debug events unless the
            // level-taking Init overload lowers it before the targets are built.
            MinimumLevel = LogLevel.Info;
        }

        public string LogFile { get; set; }
        public string LogFileXml { get; set; }

        /// <summary>
        /// Read by each Enable method when it creates a rule, so changing it later does not affect
        /// rules that already exist.
        /// </summary>
        private LogLevel MinimumLevel { get; set; }

        /// <summary>
        /// Releases the targets held by this instance; only the console field is reset to null, so
        /// the file target fields still hold their disposed objects afterwards.
        /// </summary>
        public void Dispose()
        {
            targetFile?.Dispose();
            targetXmlFile?.Dispose();
            if (targetConsole == null)
            {
                return;
            }

            targetConsole.Dispose();
            targetConsole = null;
        }

        /// <summary>
        /// Runs the four-argument Init and then, only when the File flag is set, overrides the file
        /// target's layout and encoding; an empty layout or a null encoding keeps the defaults from
        /// EnableFileLogging.
        /// </summary>
        public void Init(Modes logmode, string fileName, string className, string xmlFileName, string fileLayout, Encoding encoding)
        {
            Init(logmode, fileName, className, xmlFileName);
            if ((logmode & Modes.File) == Modes.File)
            {
                if (!string.IsNullOrEmpty(fileLayout))
                {
                    // Changes the same FileTarget object the factory already holds, so the new
                    // layout applies although the configuration was assigned in the call above.
                    targetFile.Layout = fileLayout;
                }

                if (encoding != null)
                {
                    targetFile.Encoding = encoding;
                }
            }
        }

        /// <summary>
        /// Builds the targets selected by logmode using the current MinimumLevel (Info unless
        /// changed), then activates the configuration and creates the named logger.
        /// </summary>
        public void Init(Modes logmode, string fileName, string className, string xmlFileName)
        {
            // True only when every flag in Modes.All is set in logmode; in that case both file
            // names are required.
            if ((logmode & Modes.All) == Modes.All)
            {
                // The console target is added before the name checks, so a failing check leaves it
                // in logConfig without the configuration ever being assigned to the factory.
                EnableConsoleLogging();

                if (fileName == null)
                {
                    // Null yields ArgumentNullException and empty yields ArgumentException, each
                    // naming the offending parameter.
                    throw new ArgumentNullException("fileName", "The parameter fileName must not be null.");
                }

                if (xmlFileName == null)
                {
                    throw new ArgumentNullException("xmlFileName", "The parameter xmlFileName must not be null.");
                }

                if (fileName == string.Empty)
                {
                    throw new ArgumentException("The parameter fileName must not be empty.", "fileName");
                }

                if (xmlFileName == string.Empty)
                {
                    throw new ArgumentException("The parameter xmlFileName must not be empty.", "xmlFileName");
                }

                EnableFileLogging(fileName);
                EnableXmlLogging(xmlFileName);
            }
            else
            {
                // Each flag is tested on its own, so any combination works; a logmode with none of
                // these flags enables nothing, and the logger created below then has no rule to
                // write through.
                if ((logmode & Modes.Console) == Modes.Console)
                {
                    EnableConsoleLogging();
                }

                // Only the names of the modes actually requested are validated, so xmlFileName may
                // be null when XmlFile is not set.
                if ((logmode & Modes.File) == Modes.File)
                {
                    if (fileName == null)
                    {
                        throw new ArgumentNullException("fileName", "The parameter fileName must not be null.");
                    }

                    if (fileName == string.Empty)
                    {
                        throw new ArgumentException("The parameter fileName must not be empty.", "fileName");
                    }

                    EnableFileLogging(fileName);
                }

                if ((logmode & Modes.XmlFile) == Modes.XmlFile)
                {
                    if (xmlFileName == null)
                    {
                        throw new ArgumentNullException("xmlFileName", "The parameter xmlFileName must not be null.");
                    }

                    if (xmlFileName == string.Empty)
                    {
                        throw new ArgumentException("The parameter xmlFileName must not be empty.", "xmlFileName");
                    }

                    EnableXmlLogging(xmlFileName);
                }
            }

            // Assigning logConfig after all Enable calls makes the targets and rules built above
            // take effect; GetLogger then returns the logger named by className, whose name
            // appears in every event.
            logFactory.Configuration = logConfig;
            logger = logFactory.GetLogger(className);
        }

        /// <summary>
        /// Same flow as the four-argument overload, but stores level first; the order matters
        /// because each Enable method copies MinimumLevel into its new rule. Example: passing
        /// LogLevel.Debug lets LogDebugMessage reach every target, while Trace events are still
        /// dropped.
        /// </summary>
        public void Init(Modes logmode, string fileName, string className, string xmlFileName, LogLevel level)
        {
            MinimumLevel = level;
            if ((logmode & Modes.All) == Modes.All)
            {
                EnableConsoleLogging();

                if (fileName == null)
                {
                    throw new ArgumentNullException("fileName", "The parameter fileName must not be null.");
                }

                if (xmlFileName == null)
                {
                    throw new ArgumentNullException("xmlFileName", "The parameter xmlFileName must not be null.");
                }

                if (fileName == string.Empty)
                {
                    throw new ArgumentException("The parameter fileName must not be empty.", "fileName");
                }

                if (xmlFileName == string.Empty)
                {
                    throw new ArgumentException("The parameter xmlFileName must not be empty.", "xmlFileName");
                }

                EnableFileLogging(fileName);
                EnableXmlLogging(xmlFileName);
            }
            else
            {
                if ((logmode & Modes.Console) == Modes.Console)
                {
                    EnableConsoleLogging();
                }

                if ((logmode & Modes.File) == Modes.File)
                {
                    if (fileName == null)
                    {
                        throw new ArgumentNullException("fileName", "The parameter fileName must not be null.");
                    }

                    if (fileName == string.Empty)
                    {
                        throw new ArgumentException("The parameter fileName must not be empty.", "fileName");
                    }

                    EnableFileLogging(fileName);
                }

                if ((logmode & Modes.XmlFile) == Modes.XmlFile)
                {
                    if (xmlFileName == null)
                    {
                        throw new ArgumentNullException("xmlFileName", "The parameter xmlFileName must not be null.");
                    }

                    if (xmlFileName == string.Empty)
                    {
                        throw new ArgumentException("The parameter xmlFileName must not be empty.", "xmlFileName");
                    }

                    EnableXmlLogging(xmlFileName);
                }
            }

            logFactory.Configuration = logConfig;
            logger = logFactory.GetLogger(className);
        }

        /// <summary>
        /// Always enables the console, then XML logging without validating filename; a null or
        /// empty filename makes EnableXmlLogging return early, leaving console output only.
        /// </summary>
        public void InitXml(string filename, string className)
        {
            EnableConsoleLogging();
            EnableXmlLogging(filename);
            logFactory.Configuration = logConfig;
            logger = logFactory.GetLogger(className);
        }

        /// <summary>
        /// Null or empty text is dropped silently; LogEmptyLine is the way to write a blank entry.
        /// </summary>
        public void LogInfoMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            // logger.Name is the className given to Init, recorded as the event's logger name for
            // the ${logger} item in the console layout.
            var logEvent = new LogEventInfo(LogLevel.Info, logger.Name, mytext);
            logger.Log(logEvent);
        }

        /// <summary>
        /// The id is stored as a boxed int here, while the other id overloads store
        /// id.ToString("G"); both render as the same digits in the layouts.
        /// </summary>
        public void LogInfoMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Info, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id);
            logger.Log(logEvent);
        }

        /// <summary>
        /// Adds DsCategory unconditionally, so a null or empty category is stored as given; none of
        /// the layouts built in this class render DsCategory.
        /// </summary>
        public void LogInfoMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Info, logger.Name, mytext);
            logEvent.Properties.Add("DsCategory", category);
            logger.Log(logEvent);
        }

        /// <summary>
        /// Here the category is attached only when it is non-empty, and the id is stored as its "G"
        /// text, e.g. 1201 becomes "1201".
        /// </summary>
        public void LogInfoMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Info, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                logEvent.Properties.Add("DsCategory", category);
            }

            logger.Log(logEvent);
        }

        /// <summary>
        /// A null arg0 suppresses the message entirely instead of formatting it as empty. Example:
        /// ("Copied {0} files", 3) logs "Copied 3 files"; a format referring to {1} makes
        /// string.Format throw FormatException.
        /// </summary>
        public void LogInfoMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            var mytext = string.Format(format, arg0);
            var logEvent = new LogEventInfo(LogLevel.Info, logger.Name, mytext);
            logger.Log(logEvent);
        }

        public void LogInfoMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            var mytext = string.Format(format, arg0);
            var logEvent = new LogEventInfo(LogLevel.Info, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(logEvent);
        }

        /// <summary>
        /// Takes two or more values; a single argument that is not an array binds to the object
        /// overload instead. A null args array returns without logging, while null elements inside
        /// it format as empty strings.
        /// </summary>
        public void LogInfoMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            var mytext = string.Format(format, args);
            var logEvent = new LogEventInfo(LogLevel.Info, logger.Name, mytext);
            logger.Log(logEvent);
        }

        public void LogInfoMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            var mytext = string.Format(format, args);
            var logEvent = new LogEventInfo(LogLevel.Info, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(logEvent);
        }

        /// <summary>
        /// The Error overloads below apply the same filtering as the Info ones: empty text, an
        /// empty format or null arguments log nothing.
        /// </summary>
        public void LogErrorMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Error, logger.Name, mytext);
            logger.Log(logEvent);
        }

        public void LogErrorMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Error, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(logEvent);
        }

        public void LogErrorMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            var mytext = string.Format(format, arg0);
            var logEvent = new LogEventInfo(LogLevel.Error, logger.Name, mytext);
            logger.Log(logEvent);
        }

        public void LogErrorMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            var mytext = string.Format(format, arg0);
            var logEvent = new LogEventInfo(LogLevel.Error, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(logEvent);
        }

        public void LogErrorMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            var mytext = string.Format(format, args);
            var logEvent = new LogEventInfo(LogLevel.Error, logger.Name, mytext);
            logger.Log(logEvent);
        }

        public void LogErrorMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            var mytext = string.Format(format, args);
            var logEvent = new LogEventInfo(LogLevel.Error, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(logEvent);
        }

        /// <summary>
        /// This and the Warn, Trace, Debug and Fatal category overloads attach DsCategory only when
        /// it is non-empty.
        /// </summary>
        public void LogErrorMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Error, logger.Name, mytext);
            if (!string.IsNullOrEmpty(category))
            {
                logEvent.Properties.Add("DsCategory", category);
            }

            logger.Log(logEvent);
        }

        public void LogErrorMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Error, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                logEvent.Properties.Add("DsCategory", category);
            }

            logger.Log(logEvent);
        }

        /// <summary>
        /// Warn events pass the default Info minimum level, so they reach every enabled target.
        /// </summary>
        public void LogWarningMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Warn, logger.Name, mytext);
            logger.Log(logEvent);
        }

        public void LogWarningMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Warn, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(logEvent);
        }

        public void LogWarnMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Warn, logger.Name, mytext);
            if (!string.IsNullOrEmpty(category))
            {
                logEvent.Properties.Add("DsCategory", category);
            }

            logger.Log(logEvent);
        }

        public void LogWarnMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Warn, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                logEvent.Properties.Add("DsCategory", category);
            }

            logger.Log(logEvent);
        }

        public void LogWarningMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            var mytext = string.Format(format, arg0);
            var logEvent = new LogEventInfo(LogLevel.Warn, logger.Name, mytext);
            logger.Log(logEvent);
        }

        /// <summary>
        /// With no (int, string, object) Warn overload, a single value after the format binds here
        /// as a one-element array. The "D" format gives the same digits as "G" for an int, e.g. -7
        /// becomes "-7".
        /// </summary>
        public void LogWarningMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            var mytext = string.Format(format, args);
            var logEvent = new LogEventInfo(LogLevel.Warn, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id.ToString("D"));
            logger.Log(logEvent);
        }

        public void LogWarningMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            var mytext = string.Format(format, args);
            var logEvent = new LogEventInfo(LogLevel.Warn, logger.Name, mytext);
            logger.Log(logEvent);
        }

        /// <summary>
        /// Trace events pass the rules only when MinimumLevel was set to Trace through the
        /// level-taking Init; with the default Info they are discarded.
        /// </summary>
        public void LogTraceMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Trace, logger.Name, mytext);
            logger.Log(logEvent);
        }

        public void LogTraceMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Trace, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(logEvent);
        }

        public void LogTraceMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            var mytext = string.Format(format, arg0);
            var logEvent = new LogEventInfo(LogLevel.Trace, logger.Name, mytext);
            logger.Log(logEvent);
        }

        public void LogTraceMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            var mytext = string.Format(format, arg0);
            var logEvent = new LogEventInfo(LogLevel.Trace, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(logEvent);
        }

        public void LogTraceMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            var mytext = string.Format(format, args);
            var logEvent = new LogEventInfo(LogLevel.Trace, logger.Name, mytext);
            logger.Log(logEvent);
        }

        public void LogTraceMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            var mytext = string.Format(format, args);
            var logEvent = new LogEventInfo(LogLevel.Trace, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(logEvent);
        }

        public void LogTraceMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Trace, logger.Name, mytext);
            if (!string.IsNullOrEmpty(category))
            {
                logEvent.Properties.Add("DsCategory", category);
            }

            logger.Log(logEvent);
        }

        public void LogTraceMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Trace, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                logEvent.Properties.Add("DsCategory", category);
            }

            logger.Log(logEvent);
        }

        /// <summary>
        /// Calls logger.Info directly, bypassing the empty-text check the other methods apply, so
        /// the targets write an entry with an empty message field.
        /// </summary>
        public void LogEmptyLine()
        {
            logger.Info(string.Empty);
        }

        /// <summary>
        /// Debug events are discarded under the default Info minimum level; they need the
        /// level-taking Init with Debug or Trace.
        /// </summary>
        public void LogDebugMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Debug, logger.Name, mytext);
            logger.Log(logEvent);
        }

        public void LogDebugMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            var mytext = string.Format(format, arg0);
            var logEvent = new LogEventInfo(LogLevel.Debug, logger.Name, mytext);
            logger.Log(logEvent);
        }

        public void LogDebugMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            var mytext = string.Format(format, args);
            var logEvent = new LogEventInfo(LogLevel.Debug, logger.Name, mytext);
            logger.Log(logEvent);
        }

        public void LogDebugMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Debug, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(logEvent);
        }

        public void LogDebugMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            var mytext = string.Format(format, arg0);
            var logEvent = new LogEventInfo(LogLevel.Debug, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(logEvent);
        }

        public void LogDebugMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            var mytext = string.Format(format, args);
            var logEvent = new LogEventInfo(LogLevel.Debug, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(logEvent);
        }

        public void LogDebugMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Debug, logger.Name, mytext);
            if (!string.IsNullOrEmpty(category))
            {
                logEvent.Properties.Add("DsCategory", category);
            }

            logger.Log(logEvent);
        }

        public void LogDebugMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Debug, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                logEvent.Properties.Add("DsCategory", category);
            }

            logger.Log(logEvent);
        }

        /// <summary>
        /// Fatal passes any rule whose minimum is at or below Fatal, which includes the default
        /// Info.
        /// </summary>
        public void LogFatalMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Fatal, logger.Name, mytext);
            logger.Log(logEvent);
        }

        public void LogFatalMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Fatal, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(logEvent);
        }

        public void LogFatalMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            var mytext = string.Format(format, arg0);
            var logEvent = new LogEventInfo(LogLevel.Fatal, logger.Name, mytext);
            logger.Log(logEvent);
        }

        public void LogFatalMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            var mytext = string.Format(format, arg0);
            var logEvent = new LogEventInfo(LogLevel.Fatal, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(logEvent);
        }

        public void LogFatalMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            var mytext = string.Format(format, args);
            var logEvent = new LogEventInfo(LogLevel.Fatal, logger.Name, mytext);
            logger.Log(logEvent);
        }

        public void LogFatalMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            var mytext = string.Format(format, args);
            var logEvent = new LogEventInfo(LogLevel.Fatal, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id.ToString("G"));
            logger.Log(logEvent);
        }

        public void LogFatalMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Fatal, logger.Name, mytext);
            if (!string.IsNullOrEmpty(category))
            {
                logEvent.Properties.Add("DsCategory", category);
            }

            logger.Log(logEvent);
        }

        public void LogFatalMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvent = new LogEventInfo(LogLevel.Fatal, logger.Name, mytext);
            logEvent.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                logEvent.Properties.Add("DsCategory", category);
            }

            logger.Log(logEvent);
        }

        /// <summary>
        /// Points the existing file target at a new path under the shared lock, so later events go
        /// to fileName without rebuilding the configuration.
        /// </summary>
        public void SetNewLoggingFile(string fileName)
        {
            var success = false;
            string oldFileLocation = null;

            lock (LockObject)
            {
                try
                {
                    // The old name is captured before it is overwritten so the trace message can
                    // report both paths.
                    oldFileLocation = LogFile;
                    // Throws when File mode was never enabled, because targetFile is still null;
                    // the catch then logs the failure, and LogFile keeps its previous value since
                    // its assignment is skipped.
                    targetFile.FileName = fileName;
                    LogFile = fileName;

                    success = true;
                }
                catch (Exception ex)
                {
                    LogErrorMessage("Redirecting the log file location to <{0}> failed. Exception: {1}.", fileName, ex.Message);
                    // StackTrace(ex) renders the caught exception's own frames as text for a
                    // second error entry.
                    var trace = new StackTrace(ex);
                    LogErrorMessage(trace.ToString());
                }
            }

            if (!success)
            {
                return;
            }

            // Written after the switch, so with a File target it lands in the new file, and only
            // when MinimumLevel is Trace.
            LogTraceMessage("Logging was redirected from file <{0}> to <{1}>.", oldFileLocation, fileName);
        }

        /// <summary>
        /// Returns an explanatory string rather than throwing when ex is null; otherwise it joins
        /// the traces of up to 50 nested inner exceptions ahead of ex's own trace.
        /// </summary>
        public string GetFullStackTrace(Exception ex)
        {
            if (ex == null)
            {
                return "Error calling FullStackTrace: parameter must not be null.";
            }

            var cnt = 0; // to stop after 50 levels, if we are in some weird loop
            var inner = ex.InnerException;
            // A null StackTrace, as on an exception never thrown, leaves the builder empty, and
            // inserting a null trace adds nothing.
            var fullStackTrace = new StringBuilder(ex.StackTrace);

            // Holds the shared static lock while building, so calls on any instance run one at a
            // time with each other and with SetNewLoggingFile.
            lock (LockObject)
            {
                // Each pass prepends one inner level; the six inserts at index 0 run in reverse,
                // so each block reads NewLine, " [", message, "]", NewLine, stack trace. Example:
                // ex wrapping i1 wrapping i2 yields i2's block, then i1's block, then ex's trace,
                // with i1's trace and ex's trace joined without a separator and ex's own message
                // left out.
                for (; inner != null && cnt < 50; inner = inner.InnerException, cnt++)
                {
                    fullStackTrace.Insert(0, inner.StackTrace);
                    fullStackTrace.Insert(0, System.Environment.NewLine);
                    fullStackTrace.Insert(0, "]");
                    fullStackTrace.Insert(0, inner.Message);
                    fullStackTrace.Insert(0, " [");
                    fullStackTrace.Insert(0, System.Environment.NewLine);
                }
            }

            return fullStackTrace.ToString();
        }

        /// <summary>
        /// Passes the exception itself so the ${exception} item in the console and file layouts
        /// renders it; a null ex throws at ex.Message.
        /// </summary>
        public void LogErrorException(Exception ex)
        {
            logger.Log(LogLevel.Error, ex, ex.Message, Array.Empty<object>());
        }

        /// <summary>
        /// Registers a colored console target named "console" and a rule matching every logger name
        /// at MinimumLevel or above. Example line: "14:03:27 Main 1201 Copied 3 files", where the
        /// exception column is empty.
        /// </summary>
        private void EnableConsoleLogging()
        {
            targetConsole = new ColoredConsoleTarget();
            logConfig.AddTarget("console", targetConsole);
            // The backslash-escaped colons keep NLog from reading them as renderer option
            // separators, so the time prints as HH:mm:ss.
            targetConsole.Layout = "${date:format=HH\\:mm\\:ss} ${logger} ${event-context:item=MessageId} ${message} ${exception}";
            logRuleConsole = new LoggingRule("*", MinimumLevel, targetConsole);
            logConfig.LoggingRules.Add(logRuleConsole);
        }

        /// <summary>
        /// Repeats the empty-name check for callers that skip Init's validation, and records the
        /// path in LogFile so SetNewLoggingFile can report it as the previous location.
        /// </summary>
        private void EnableFileLogging(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("Log file name must not be empty.");
            }

            LogFile = fileName;
            // Tab-separated columns: time, MessageId, level, message, exception. Example:
            // 14:03:27, tab, 1201, tab, Info, tab, Copied 3 files, tab, then an empty exception
            // column.
            targetFile = new FileTarget
            {
                Layout = "${date:format=HH\\:mm\\:ss}\t${event-context:item=MessageId}\t${level}\t${message}\t${exception}",
                FileName = fileName
            };
            logConfig.AddTarget("file", targetFile);
            logRuleFile = new LoggingRule("*", MinimumLevel, targetFile);
            logConfig.LoggingRules.Add(logRuleFile);
        }

        /// <summary>
        /// Unlike EnableFileLogging, a null or empty name returns quietly without adding a target
        /// or rule; this is the only guard on the InitXml path.
        /// </summary>
        private void EnableXmlLogging(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            targetXmlFile = new FileTarget
            {
                FileName = filename
            };
            logConfig.AddTarget("xml", targetXmlFile);
            // Log4JXmlEventLayout writes each event as a log4j-style XML element; the layout is
            // set after AddTarget on the same object the configuration holds.
            targetXmlFile.Layout = new Log4JXmlEventLayout();
            logRuleXml = new LoggingRule("*", MinimumLevel, targetXmlFile);
            logConfig.LoggingRules.Add(logRuleXml);
        }
    }
}
