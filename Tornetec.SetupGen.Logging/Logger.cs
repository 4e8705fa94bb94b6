using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using System;
using System.Diagnostics;
using System.Text;

namespace Tornetec.SetupGen.Logging
{
    /// <summary>
    /// The logger is a singleton class to handle NLog usage
    /// </summary>
    public class Logger : IDisposable
    {

        #region private members

        /// <summary>
        /// Singleton instance
        /// </summary>
        private static Logger instance = null;
        /// <summary>
        /// Object to lock the Singleton instance
        /// </summary>
        private static readonly object LockObject = new object();


        /// <summary>
        /// The property name for the message id
        /// </summary>
        private const string MessageId = "MessageId";

        /// <summary>
        /// Logging configuration for NLog
        /// </summary>
        private readonly LoggingConfiguration logConfig;

        /// <summary>
        /// NLog console target
        /// </summary>
        private ColoredConsoleTarget targetConsole;

        /// <summary>
        /// Nlog file target
        /// </summary>
        private FileTarget targetFile;

        /// <summary>
        /// NLog XML file target
        /// </summary>
        private FileTarget targetXmlFile;

        /// <summary>
        /// NLog console logging rule
        /// </summary>
        private LoggingRule logRuleConsole;

        /// <summary>
        /// NLog file logging rule
        /// </summary>
        private LoggingRule logRuleFile;

        /// <summary>
        /// NLog xml logging rule
        /// </summary>
        private LoggingRule logRuleXml;

        /// <summary>
        /// Nlog logger for writing messages
        /// </summary>
        private NLog.Logger logger;

        #endregion

        #region public properties

        /// <summary>
        /// Gets the logger singleton instance
        /// </summary>
        public static Logger Instance
        {
            // The instance is created lazily on first access. The lock makes threads racing on
            // that first access share one instance. The same LockObject also guards
            // SetNewLoggingFile and GetFullStackTrace, so those wait on each other and on this
            // getter.
            get
            {
                lock (Logger.LockObject)
                {
                    if (instance == null)
                    {
                        instance = new Logger();
                    }

                    return instance;
                }
            }
        }

        /// <summary>
        /// Gets or sets the log file location
        /// </summary>
        public string LogFile { get; set; }

        /// <summary>
        /// Gets or sets the Xml log file location
        /// </summary>
        public string LogFileXml { get; set; }

        /// <summary>
        /// Gets or sets the default log level. The default is Info
        /// </summary>
        private LogLevel MinimumLevel { get; set; }

        #endregion

        #region lifetime

        /// <summary>
        /// Hide the constructor to prevent external instantiation
        /// </summary>
        private Logger()
        {
            // One configuration object lives for the whole singleton. Every Enable* call adds its
            // target and appends its rule to it. Only SetLoglevel ever removes a rule, so a second
            // Init adds rules next to the existing ones.
            this.logConfig = new LoggingConfiguration();
            // Every rule built by the Enable* helpers copies this level when it is created. Only
            // the Init overload that takes a LogLevel changes it, and that change stays for later
            // Init calls as well.
            this.MinimumLevel = LogLevel.Info;
        }

        /// <summary>
        /// Default dispose method
        /// </summary>
        public void Dispose()
        {
            // The file targets are disposed but their references are kept. The console target
            // reference is cleared, so a second Dispose skips it.
            this.targetFile?.Dispose();
            this.targetXmlFile?.Dispose();
            if (this.targetConsole == null)
            {
                return;
            }

            this.targetConsole.Dispose();
            this.targetConsole = null;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Initialize logging via the Tornetec logging framework using properties configured in the TorneTec logging configuration file (Classname.Level["DsCategory"])
        /// </summary>
        /// <param name="logmode">Mode used for logging (a combination of several modes possible)</param>
        /// <param name="fileName">Filename for the log file</param>
        /// <param name="className">Classname for GetClassLogger reference</param>
        /// <param name="xmlFileName">Filename for the XML log file</param>
        /// <param name="encoding">Encoding for the log file</param>
        /// <param name="fileLayout">Custom file layout</param>
        /// <param name="consoleLayout">Custom console layout</param>
        public void Init(Modes logmode, string fileName, string className, string xmlFileName, Encoding encoding, string fileLayout = "", string consoleLayout = "")
        {
            // The base overload must run first. The layout and encoding overrides below write to
            // targetFile and targetConsole, which exist only after the matching mode has been
            // enabled there.
            this.Init(logmode, fileName, className, xmlFileName);

            if ((logmode & Modes.File) == Modes.File)
            {
                if (!string.IsNullOrEmpty(fileLayout))
                {
                    this.targetFile.Layout = fileLayout;
                }
                if (encoding != null)
                {
                    this.targetFile.Encoding = encoding;
                    // Reload is called on whatever configuration LogManager holds at this moment.
                    // logConfig itself is handed to LogManager again at the end of this method.
                    LogManager.Configuration.Reload();
                }

            }
            if ((logmode & Modes.Console) == Modes.Console)
            {
                if (!string.IsNullOrEmpty(consoleLayout))
                {
                    this.targetConsole.Layout = consoleLayout;
                    LogManager.Configuration.Reload();
                }
            }

            // Assigning the configuration again after the overrides makes NLog use the changed
            // layout and encoding of the targets.
            LogManager.Configuration = this.logConfig;
            // Every Log* method dereferences this logger. Calling any of them before some Init or
            // InitXml has run throws NullReferenceException.
            this.logger = LogManager.GetLogger(className);
        }

        /// <summary>
        /// Default method to initialize logging. 
        /// </summary>
        /// <param name="logmode">Mode used for logging (a combination of several modes possible)</param>
        /// <param name="fileName">Filename for the log file</param>
        /// <param name="className">Classname for GetClassLogger reference</param>
        /// <param name="xmlFileName">Filename for the XML log file</param>
        public void Init(Modes logmode, string fileName, string className, string xmlFileName)
        {
            // EnableConsoleLogging runs before the file names are checked. An exception below
            // therefore leaves the console target and rule in logConfig, although
            // LogManager.Configuration is not assigned. Null gives ArgumentNullException and an
            // empty string gives ArgumentException. A whitespace name passes.
            if ((logmode & Modes.All) == Modes.All)
            {
                //Logging to console, File and XML
                this.EnableConsoleLogging();
                if (fileName == null)
                {
                    throw new ArgumentNullException("fileName", "The parameter fileName must not be null.");
                }
                if (xmlFileName == null)
                {
                    throw new ArgumentNullException("xmlFileName", "The parameter xmlFileName must not be null.");
                }
                if (String.Empty == fileName)
                {
                    throw new ArgumentException("The parameter fileName must not be empty.", "fileName");
                }
                if (String.Empty == xmlFileName)
                {
                    throw new ArgumentException("The parameter xmlFileName must not be empty.", "xmlFileName");
                }
                this.EnableFileLogging(fileName);
                this.EnableXmlLogging(xmlFileName);
            }
            else
            {
                //Logging to console only
                if ((logmode & Modes.Console) == Modes.Console)
                {
                    this.EnableConsoleLogging();
                }
                //Logging to file only
                if ((logmode & Modes.File) == Modes.File)
                {
                    if (fileName == null)
                    {
                        throw new ArgumentNullException("fileName", "The parameter fileName must not be null.");
                    }
                    if (String.Empty == fileName)
                    {
                        throw new ArgumentException("The parameter fileName must not be empty.", "fileName");
                    }
                    this.EnableFileLogging(fileName);
                }

                //Logging to xml file only
                if ((logmode & Modes.XmlFile) == Modes.XmlFile)
                {
                    if (xmlFileName == null)
                    {
                        throw new ArgumentNullException("xmlFileName", "The parameter xmlFileName must not be null.");
                    }
                    if (String.Empty == xmlFileName)
                    {
                        throw new ArgumentException("The parameter xmlFileName must not be empty.", "xmlFileName");
                    }
                    this.EnableXmlLogging(xmlFileName);
                }
            }
            // Setting Configuration makes NLog apply the new targets and rules. Loggers obtained
            // after this point write through them.
            LogManager.Configuration = this.logConfig;
            this.logger = LogManager.GetLogger(className);
        }

        /// <summary>
        /// Default method to initialize logging with a default log level. 
        /// </summary>
        /// <param name="logmode">Mode used for logging (a combination of several modes possible)</param>
        /// <param name="fileName">Filename for the log file</param>
        /// <param name="className">Classname for GetClassLogger reference</param>
        /// <param name="xmlFileName">Filename for the XML log file</param>
        /// <param name="level">The default log level used for initialization</param>
        public void Init(Modes logmode, string fileName, string className, string xmlFileName, LogLevel level)
        {
            // The level must be stored before any Enable* call, because each new rule copies
            // MinimumLevel at creation. Setting it afterwards would leave the new rules at the
            // previous level.
            this.MinimumLevel = level;

            // Same validation and order as the four-argument overload. A throw here leaves
            // MinimumLevel already changed.
            if ((logmode & Modes.All) == Modes.All)
            {
                //Logging to console, File and XML
                this.EnableConsoleLogging();
                if (fileName == null)
                {
                    throw new ArgumentNullException("fileName", "The parameter fileName must not be null.");
                }
                if (xmlFileName == null)
                {
                    throw new ArgumentNullException("xmlFileName", "The parameter xmlFileName must not be null.");
                }
                if (String.Empty == fileName)
                {
                    throw new ArgumentException("The parameter fileName must not be empty.", "fileName");
                }
                if (String.Empty == xmlFileName)
                {
                    throw new ArgumentException("The parameter xmlFileName must not be empty.", "xmlFileName");
                }
                this.EnableFileLogging(fileName);
                this.EnableXmlLogging(xmlFileName);
            }
            else
            {
                //Logging to console only
                if ((logmode & Modes.Console) == Modes.Console)
                {
                    this.EnableConsoleLogging();
                }
                //Logging to file only
                if ((logmode & Modes.File) == Modes.File)
                {
                    if (fileName == null)
                    {
                        throw new ArgumentNullException("fileName", "The parameter fileName must not be null.");
                    }
                    if (String.Empty == fileName)
                    {
                        throw new ArgumentException("The parameter fileName must not be empty.", "fileName");
                    }
                    this.EnableFileLogging(fileName);
                }

                //Logging to xml file only
                if ((logmode & Modes.XmlFile) == Modes.XmlFile)
                {
                    if (xmlFileName == null)
                    {
                        throw new ArgumentNullException("xmlFileName", "The parameter xmlFileName must not be null.");
                    }
                    if (String.Empty == xmlFileName)
                    {
                        throw new ArgumentException("The parameter xmlFileName must not be empty.", "xmlFileName");
                    }
                    this.EnableXmlLogging(xmlFileName);
                }
            }
            LogManager.Configuration = this.logConfig;
            this.logger = LogManager.GetLogger(className);
        }

        /// <summary>
        /// Initialize logging via XML format
        /// </summary>
        /// <param name="filename">XML filename</param>
        /// <param name="className">Classname for GetClassLogger reference</param>
        public void InitXml(string filename, string className)
        {
            // Console output is always enabled here. A null or empty filename makes
            // EnableXmlLogging return silently, leaving console output only.
            this.EnableConsoleLogging();
            this.EnableXmlLogging(filename);
            LogManager.Configuration = this.logConfig;
            this.logger = LogManager.GetLogger(className);
        }

        /// <summary>
        /// Sets a new output file
        /// </summary>
        /// <param name="fileName">The new filename for the logging output</param>
        public void SetNewLoggingFile(string fileName)
        {
            bool success;
            string oldFile = null;

            // Runs under the same LockObject as the Instance getter and GetFullStackTrace.
            lock (Logger.LockObject)
            {
                try
                {
                    // The previous path is read first so the trace message below can name it.
                    oldFile = this.LogFile;
                    // If no file target was ever created, this assignment throws. The exception is
                    // caught below and reported through the error log instead of reaching the
                    // caller.
                    this.targetFile.FileName = fileName;
                    // LogFile changes only after the target accepted the new name. On failure it
                    // keeps the old path.
                    this.LogFile = fileName;
                    success = true;
                }
                catch (Exception e)
                {
                    this.LogErrorMessage("Redirecting the log file location to <{0}> failed. Exception: {1}.", fileName, e.Message);

                    // The frames are taken from the caught exception, since the line above logs
                    // only its message.
                    StackTrace exceptionTrace = new StackTrace(e);
                    this.LogErrorMessage(exceptionTrace.ToString());
                    success = false;
                }
            }

            // The success message is written outside the lock and at Trace level. With the default
            // Info rules it does not appear.
            if (!success)
            {
                return;
            }
            // With a null oldFile, as when LogFile was never set, the first placeholder renders as
            // empty, e.g. "from file <> to <new.log>".
            this.LogTraceMessage("Logging was redirected from file <{0}> to <{1}>.", oldFile, fileName);
        }

        /// <summary>
        /// Modifying the log level for the given process mode
        /// </summary>
        /// <param name="logmode">The process mode which must be changed.</param>
        /// <param name="logLevel">The new log level</param>
        public void SetLoglevel(Modes logmode, LogLevel logLevel)
        {
            //Console
            if ((logmode & Modes.Console) == Modes.Console)
            {
                // A rule's level is fixed when it is built, so the old rule is removed and a new
                // one is built for the same target with the new level.
                logConfig.LoggingRules.Remove(this.logRuleConsole);
                this.logRuleConsole = new LoggingRule("*", logLevel, this.targetConsole);
                this.logConfig.LoggingRules.Add(this.logRuleConsole);
                // Reassigning the configuration makes NLog rebuild its mapping of loggers to
                // targets from the changed rule list.
                LogManager.Configuration = this.logConfig;
                LogManager.Configuration.Reload();
            }
            //File
            if ((logmode & Modes.File) == Modes.File)
            {
                logConfig.LoggingRules.Remove(this.logRuleFile);
                this.logRuleFile = new LoggingRule("*", logLevel, this.targetFile);
                this.logConfig.LoggingRules.Add(this.logRuleFile);
                LogManager.Configuration = this.logConfig;
                LogManager.Configuration.Reload();
            }

            //XML
            if ((logmode & Modes.XmlFile) == Modes.XmlFile)
            {
                logConfig.LoggingRules.Remove(this.logRuleXml);
                this.logRuleXml = new LoggingRule("*", logLevel, this.targetXmlFile);
                this.logConfig.LoggingRules.Add(this.logRuleXml);
                LogManager.Configuration = this.logConfig;
                LogManager.Configuration.Reload();
            }
        }

        /// <summary>
        /// Log Info message.
        /// </summary>
        /// <param name="mytext">Text to Log</param>
        public void LogInfoMessage(string mytext)
        {
            // Null or empty text is dropped without writing any event. Passing typeof(Logger) as
            // the wrapper type lets NLog skip this class's frames when it resolves the call site,
            // so the caller is reported.
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            var levent = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log Info message with message id.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="mytext">Text to Log</param>
        public void LogInfoMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            var levent = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            // This overload stores the id as the int itself, while the others store its "G"
            // string. ${event-context} renders both as the same digits, e.g. 42.
            levent.Properties.Add(MessageId, id);
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log Info message with category.
        /// </summary>
        /// <param name="mytext">Text to Log</param>
        /// <param name="category">Category for the message</param>
        public void LogInfoMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            var levent = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            // The category is added even when null or empty. The other ...WithCategory methods
            // skip it in that case.
            levent.Properties.Add("DsCategory", category);
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log Info message with message id and category.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="mytext">Text to Log</param>
        /// <param name="category">Category for the message</param>
        public void LogInfoMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            var levent = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            // "G" on an int gives plain digits without group separators, e.g. 1234 gives "1234"
            // and -5 gives "-5".
            levent.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                levent.Properties.Add("DsCategory", category);
            }
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log Info message with format and argument.
        /// </summary>
        /// <param name="format">Format string to use</param>
        /// <param name="arg0">Text to pass to format string</param>
        public void LogInfoMessage(string format, object arg0)
        {
            // A single null argument suppresses the whole message instead of formatting it as
            // empty. A format that refers to an index above {0}, such as "{1}", makes
            // string.Format throw FormatException.
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }
            string mytext = string.Format(format, arg0);
            var levent = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log Info message with message id, format and argument.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="format">Format string to use</param>
        /// <param name="arg0">Text to pass to format string</param>
        public void LogInfoMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }
            string mytext = string.Format(format, arg0);
            var levent = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            levent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log Info message with format and arguments.
        /// </summary>
        /// <param name="format">Format string to use</param>
        /// <param name="args">Argument(s) to pass to format string</param>
        public void LogInfoMessage(string format, params object[] args)
        {
            // Only a null array is rejected. An empty array passes, so a format with no
            // placeholders is logged as is, and one containing "{0}" throws FormatException.
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }
            string mytext = string.Format(format, args);
            var levent = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log Info message with message id, format and arguments.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="format">Format string to use</param>
        /// <param name="args">Argument(s) to pass to format string</param>
        public void LogInfoMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }
            string mytext = string.Format(format, args);
            var levent = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            levent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log error message.
        /// </summary>
        /// <param name="mytext">Text to Log</param>
        public void LogErrorMessage(string mytext)
        {
            // Same rules as the Info overloads: empty text is dropped, and the wrapper type hides
            // this class from the call site.
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            var levent = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log error message with message id.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="mytext">Text to Log</param>
        public void LogErrorMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            var levent = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            levent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log error message with format and argument.
        /// </summary>
        /// <param name="format">Format string to use</param>
        /// <param name="arg0">Text to pass to format string</param>
        public void LogErrorMessage(string format, object arg0)
        {
            // A null argument drops the message. An out-of-range placeholder throws
            // FormatException from string.Format.
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }
            string mytext = string.Format(format, arg0);
            var levent = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log error message with message id, format and argument.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="format">Format string to use</param>
        /// <param name="arg0">Text to pass to format string</param>
        public void LogErrorMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }
            string mytext = string.Format(format, arg0);
            var levent = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            levent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log error message with format and arguments.
        /// </summary>
        /// <param name="format">Format string to use</param>
        /// <param name="args">Argument(s) to pass to format string</param>
        public void LogErrorMessage(string format, params object[] args)
        {
            // A call such as LogErrorMessage("x {0} {1}", a, b) binds here. With a single
            // non-array argument, the object overload above is chosen instead.
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }
            string mytext = string.Format(format, args);
            var levent = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log error message with message id, format and arguments.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="format">Format string to use</param>
        /// <param name="args">Argument(s) to pass to format string</param>
        public void LogErrorMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }
            string mytext = string.Format(format, args);
            var levent = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            levent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log Error message with category.
        /// </summary>
        /// <param name="mytext">Text to Log</param>
        /// <param name="category">Category for the message</param>
        public void LogErrorMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            var levent = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            // A null or empty category leaves the property unset, so any layout reading DsCategory
            // renders it as empty.
            if (!string.IsNullOrEmpty(category))
            {
                levent.Properties.Add("DsCategory", category);
            }
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log Error message with message id and category.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="mytext">Text to Log</param>
        /// <param name="category">Category for the message</param>
        public void LogErrorMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            var levent = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            levent.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                levent.Properties.Add("DsCategory", category);
            }
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log Warning message.
        /// </summary>
        /// <param name="mytext">Text to Log</param>
        public void LogWarningMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            var levent = new LogEventInfo(LogLevel.Warn, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log Warning message with message id.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="mytext">Text to Log</param>
        public void LogWarningMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            var levent = new LogEventInfo(LogLevel.Warn, this.logger.Name, mytext);
            levent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log Warn message with category.
        /// </summary>
        /// <param name="mytext">Text to Log</param>
        /// <param name="category">Category for the message</param>
        public void LogWarnMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            var levent = new LogEventInfo(LogLevel.Warn, this.logger.Name, mytext);
            if (!string.IsNullOrEmpty(category))
            {
                levent.Properties.Add("DsCategory", category);
            }
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log Warn message with message id and category.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="mytext">Text to Log</param>
        /// <param name="category">Category for the message</param>
        public void LogWarnMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            var levent = new LogEventInfo(LogLevel.Warn, this.logger.Name, mytext);
            levent.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                levent.Properties.Add("DsCategory", category);
            }
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log warning message with format and argument.
        /// </summary>
        /// <param name="format">Format string to use</param>
        /// <param name="arg0">Text to pass to format string</param>
        public void LogWarningMessage(string format, object arg0)
        {
            // There is no int-plus-single-argument warning overload, so LogWarningMessage(id,
            // format, arg) binds to the params overload below.
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }
            string mytext = string.Format(format, arg0);
            var levent = new LogEventInfo(LogLevel.Warn, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log warning message with message id, format and arguments.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="format">Format string to use</param>
        /// <param name="args">Argument(s) to pass to format string</param>
        public void LogWarningMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }
            string mytext = string.Format(format, args);
            var levent = new LogEventInfo(LogLevel.Warn, this.logger.Name, mytext);
            // "D" with no precision gives the same digits as "G" for an int, e.g. 7 gives "7".
            levent.Properties.Add(MessageId, id.ToString("D"));
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log warning message with format and arguments.
        /// </summary>
        /// <param name="format">Format string to use</param>
        /// <param name="args">Argument(s) to pass to format string</param>
        public void LogWarningMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }
            string mytext = string.Format(format, args);
            var levent = new LogEventInfo(LogLevel.Warn, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log Trace message.
        /// </summary>
        /// <param name="mytext">Text to Log</param>
        public void LogTraceMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            // Trace events reach a target only when its rule level is Trace. The default Info
            // level discards them.
            var levent = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log Trace message with message id.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="mytext">Text to Log</param>
        public void LogTraceMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            var levent = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            levent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log Trace message with format and argument.
        /// </summary>
        /// <param name="format">Format string to use</param>
        /// <param name="arg0">Text to pass to format string</param>
        public void LogTraceMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }
            string mytext = string.Format(format, arg0);
            var levent = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log Trace message with message id, format and argument.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="format">Format string to use</param>
        /// <param name="arg0">Text to pass to format string</param>
        public void LogTraceMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }
            string mytext = string.Format(format, arg0);
            var levent = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            levent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log Trace message with format and arguments.
        /// </summary>
        /// <param name="format">Format string to use</param>
        /// <param name="args">Argument(s) to pass to format string</param>
        public void LogTraceMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }
            string mytext = string.Format(format, args);
            var levent = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log trace message with message id, format and arguments.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="format">Format string to use</param>
        /// <param name="args">Argument(s) to pass to format string</param>
        public void LogTraceMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }
            string mytext = string.Format(format, args);
            var levent = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            levent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log trace message with category.
        /// </summary>
        /// <param name="mytext">Text to Log</param>
        /// <param name="category">Category for the message</param>
        public void LogTraceMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            var levent = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            if (!string.IsNullOrEmpty(category))
            {
                levent.Properties.Add("DsCategory", category);
            }
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log trace message with id and category.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="mytext">Text to Log</param>
        /// <param name="category">Category for the message</param>
        public void LogTraceMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            var levent = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            levent.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                levent.Properties.Add("DsCategory", category);
            }

            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log an empty Info line.
        /// </summary>
        public void LogEmptyLine()
        {
            // This call goes straight to NLog, skipping the empty-text check and the wrapper type
            // the other methods use. An Info event with an empty message is written, and the file
            // layout still prints the time, id and level columns.
            this.logger.Info(string.Empty);
        }

        /// <summary>
        /// Log debug message.
        /// </summary>
        /// <param name="mytext">Text to Log</param>
        public void LogDebugMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            // Debug events are discarded under the default Info rules unless SetLoglevel or the
            // level-taking Init lowers the level.
            var levent = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log debug message with format and argument.
        /// </summary>
        /// <param name="format">Format string to use</param>
        /// <param name="arg0">Text to pass to format string</param>
        public void LogDebugMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }
            string mytext = string.Format(format, arg0);
            var levent = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log debug message with format and arguments.
        /// </summary>
        /// <param name="format">Format string to use</param>
        /// <param name="args">Argument(s) to pass to format string</param>
        public void LogDebugMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }
            string mytext = string.Format(format, args);
            var levent = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log debug message with message id and text.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="mytext">Text to Log</param>
        public void LogDebugMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            var levent = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            levent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log debug message with message id, format and argument.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="format">Format string to use</param>
        /// <param name="arg0">Text to pass to format string</param>
        public void LogDebugMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }
            string mytext = string.Format(format, arg0);
            var levent = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            levent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log debug message with message id, format and arguments.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="format">Format string to use</param>
        /// <param name="args">Argument(s) to pass to format string</param>
        public void LogDebugMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }
            string mytext = string.Format(format, args);
            var levent = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            levent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log debug message with category.
        /// </summary>
        /// <param name="mytext">Text to Log</param>
        /// <param name="category">Category for the message</param>
        public void LogDebugMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            var levent = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            if (!string.IsNullOrEmpty(category))
            {
                levent.Properties.Add("DsCategory", category);
            }
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log debug message with message id and category.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="mytext">Text to Log</param>
        /// <param name="category">Category for the message</param>
        public void LogDebugMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            var levent = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            levent.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                levent.Properties.Add("DsCategory", category);
            }
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log fatal message.
        /// </summary>
        /// <param name="mytext">Text to Log</param>
        public void LogFatalMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            var levent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log fatal message with message id.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="mytext">Text to Log</param>
        public void LogFatalMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            var levent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            levent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log fatal message with format and argument.
        /// </summary>
        /// <param name="format">Format string to use</param>
        /// <param name="arg0">Text to pass to format string</param>
        public void LogFatalMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }
            string mytext = string.Format(format, arg0);
            var levent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log fatal message with message id, format and argument.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="format">Format string to use</param>
        /// <param name="arg0">Text to pass to format string</param>
        public void LogFatalMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }
            string mytext = string.Format(format, arg0);
            var levent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            levent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log fatal message with format and arguments.
        /// </summary>
        /// <param name="format">Format string to use</param>
        /// <param name="args">Argument(s) to pass to format string</param>
        public void LogFatalMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }
            string mytext = string.Format(format, args);
            var levent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log fatal message with message id, format and arguments.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="format">Format string to use</param>
        /// <param name="args">Argument(s) to pass to format string</param>
        public void LogFatalMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }
            string mytext = string.Format(format, args);
            var levent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            levent.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log fatal message with category.
        /// </summary>
        /// <param name="mytext">Text to Log</param>
        /// <param name="category">Category for the message</param>
        public void LogFatalMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            var levent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            if (!string.IsNullOrEmpty(category))
            {
                levent.Properties.Add("DsCategory", category);
            }
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Log fatal message with message id and category.
        /// </summary>
        /// <param name="id">Message Id</param>
        /// <param name="mytext">Text to Log</param>
        /// <param name="category">Category for the message</param>   
        public void LogFatalMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            var levent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            levent.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                levent.Properties.Add("DsCategory", category);
            }
            this.logger.Log(typeof(Logger), levent);
        }

        /// <summary>
        /// Helper function to log a full exception stack trace
        /// </summary>
        /// <param name="ex">The exception to be logged</param>
        public string GetFullStackTrace(Exception ex)
        {
            // The depth cap bounds how many inner exceptions are appended, so the output stays
            // finite on a very deep chain.
            const int maxStackTraceDepth = 50;
            if (ex == null)
            {
                // A null argument returns a text instead of throwing, so the result can be logged
                // directly.
                return "Error calling FullStackTrace: parameter must not be null.";
            }

            // extract all stack traces from nested exceptions and add them to the return message
            int dep = 0;
            // The outer exception's trace already seeds the builder. Its Message is never added,
            // only the messages of inner exceptions.
            Exception currentException = ex.InnerException;
            StringBuilder fullStackTraceStringBuilder = new StringBuilder(ex.StackTrace);
            lock (Logger.LockObject)
            {
                // Each inner exception is prepended, so the innermost ends up first. For ex→A→B
                // the result is NL " [" B.Message "]" NL B.StackTrace NL " [" A.Message "]" NL
                // A.StackTrace ex.StackTrace.
                for (; currentException != null && maxStackTraceDepth > dep; currentException = currentException.InnerException, dep++)
                {
                    // A null StackTrace, as on an exception that was never thrown, inserts
                    // nothing.
                    fullStackTraceStringBuilder.Insert(0, currentException.StackTrace);
                    fullStackTraceStringBuilder.Insert(0, Environment.NewLine);
                    fullStackTraceStringBuilder.Insert(0, "]");
                    fullStackTraceStringBuilder.Insert(0, currentException.Message);
                    fullStackTraceStringBuilder.Insert(0, " [");
                    fullStackTraceStringBuilder.Insert(0, Environment.NewLine);
                }
            }
            return fullStackTraceStringBuilder.ToString();
        }

        /// <summary>
        /// Helper function to log an exception
        /// </summary>
        /// <param name="ex">The exception to be logged</param>
        public void LogErrorException(Exception ex)
        {
            // ex must not be null, since ex.Message is read first. Passing the exception itself
            // fills the ${exception} part of the layouts.
            this.logger.Log(LogLevel.Error, ex, ex.Message);
        }

        #endregion

        #region helper methods

        /// <summary>
        /// Configures the NLog instance for Console Logging
        /// </summary>
        private void EnableConsoleLogging()
        {
            // Target where to log to: Console
            this.targetConsole = new ColoredConsoleTarget();
            // The target is registered under a fixed name. Every call registers a new target under
            // "console" again and appends a further rule below.
            this.logConfig.AddTarget("console", this.targetConsole);

            //Output format
            this.targetConsole.Layout = "${date:format=HH\\:mm\\:ss} ${logger} ${event-context:item=MessageId} ${message} ${exception}";

            //Rules for mapping loggers to targets            
            this.logRuleConsole = new LoggingRule("*", this.MinimumLevel, this.targetConsole);
            // "*" matches every logger name. The level is the MinimumLevel at the moment of this
            // call.
            this.logConfig.LoggingRules.Add(this.logRuleConsole);
        }

        /// <summary>
        /// Configures the NLog instance for File Logging
        /// </summary>
        /// <param name="fileName">Filename of the log file</param>
        private void EnableFileLogging(string fileName)
        {
            // This check runs only after the Init checks that name the parameter. It throws
            // without a parameter name.
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("Log file name must not be empty.");
            }

            // LogFile is recorded as soon as validation passes. SetNewLoggingFile later reads it
            // as the old path.
            this.LogFile = fileName;

            // Target where to log to: File
            this.targetFile = new FileTarget();
            // Output format
            this.targetFile.Layout = "${date:format=HH\\:mm\\:ss}\t${event-context:item=MessageId}\t${level}\t${message}\t${exception}";
            // Filename of the log file
            this.targetFile.FileName = fileName;

            this.logConfig.AddTarget("file", this.targetFile);

            // Rules for mapping loggers to targets            
            this.logRuleFile = new LoggingRule("*", this.MinimumLevel, this.targetFile);
            // The file rule copies MinimumLevel now. A later change needs SetLoglevel.
            this.logConfig.LoggingRules.Add(this.logRuleFile);
        }

        /// <summary>
        /// Configures the NLog instance for XML File Logging
        /// </summary>
        /// <param name="filename">Filename of the log file</param>
        private void EnableXmlLogging(string filename)
        {
            // Unlike EnableFileLogging, an empty name returns without error. In that case no XML
            // target or rule exists, and targetXmlFile keeps its earlier value.
            if (String.IsNullOrEmpty(filename))
            {
                return;
            }

            this.targetXmlFile = new FileTarget();
            //Filename of the XML file
            this.targetXmlFile.FileName = filename;

            // The target is registered under the fixed name "xml". Log4JXmlEventLayout writes each
            // event as its own log4j:event element with no enclosing root, so the file is a
            // sequence of XML fragments.
            this.logConfig.AddTarget("xml", this.targetXmlFile);
            // Output format
            this.targetXmlFile.Layout = new Log4JXmlEventLayout();

            // Rules for mapping loggers to targets            
            this.logRuleXml = new LoggingRule("*", this.MinimumLevel, this.targetXmlFile);
            // The XML rule is independent of the file and console rules, so SetLoglevel with
            // Modes.XmlFile changes only this one.
            this.logConfig.LoggingRules.Add(this.logRuleXml);
        }
        #endregion
    }
}
