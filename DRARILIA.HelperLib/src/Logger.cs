using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Configuration;

namespace DRARILIA.HelperLib
{
    /// <summary>
    ///     Provides output functionality as logfile and as notification event
    /// </summary>
    public class Logger : ILogger
    {
        /// <summary>
        ///         
        ///   Gets or sets the logging path in which to store the log files.
        /// 
        /// </summary>
        public string LoggingPath { get; set; }

        /// <summary>
        /// Gets or sets the enable debug.
        /// </summary>
        /// <value>
        /// The enable debug.
        /// </value>
        public bool OutputDebugInfo { get; set; }

        /// <summary>
        ///     Informs about new outputs to be displayed on Gui
        /// </summary>
        public event EventHandler OnLogNotify;

        /// <summary>
        /// Initializes a new instance of the <see cref="Logger"/> class.
        /// </summary>
        /// <param name="asm">The asm.</param>
        /// <param name="type">The type.</param>
        public Logger(Assembly asm, LoggerType type, bool outputDebugInfo = false)
        {

            Init(asm, Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), "log"), type, outputDebugInfo);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Logger"/> class.
        /// </summary>
        /// <param name="asm">The asm.</param>
        /// <param name="type">The type.</param>
        /// <param name="path">The path.</param>
        public Logger(Assembly asm, LoggerType type, string path, bool outputDebugInfo = false)
        {
            Init(asm, path, type, outputDebugInfo);
        }

        /// <summary>
        /// Initializes the specified caller.
        /// </summary>
        /// <param name="caller">The caller.</param>
        /// <param name="path">The path.</param>
        /// <param name="type">The type.</param>
        private void Init(Assembly caller, string path, LoggerType type, bool outputDebugInfo)
        {
            string enableParallelLogging = ConfigurationManager.AppSettings.Get("Logger.EnableParallelLogging");

            if (enableParallelLogging != null && enableParallelLogging.ToLower().Equals("true"))
            {

                string fileName = Path.GetFileName(caller.Location);
                path = Path.Combine(path, fileName);

            }
            LoggingPath = path;

            string enabledebug = ConfigurationManager.AppSettings.Get("Logger.EnableDebugInfo");

            OutputDebugInfo = enabledebug != null ? enabledebug.ToLower().Equals("true") : outputDebugInfo;

            loggerType = type;
            logIsOpen = true;

            if (!string.IsNullOrEmpty(LoggingPath))
            {
                if (!Directory.Exists(LoggingPath))
                {
                    try
                    {
                        Directory.CreateDirectory(LoggingPath);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Unable to create logging directory: " + ex.ToString());
                    }
                }
            }
            else
            {
                Trace.WriteLine("No logging directory selected!");
            }

            if (loggerType == LoggerType.InstanceOriented)
            {
                File.WriteAllText(Path.Combine(LoggingPath, "core.log"), string.Format("                {0}/{1:00}/{2:00} {3}", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.ToLongTimeString() + Environment.NewLine + Environment.NewLine + Environment.NewLine));

                if (File.Exists(Path.Combine(LoggingPath, "debug.log")))
                {
                    File.Delete(Path.Combine(LoggingPath, "debug.log"));
                }
            }

            AddToLog(LogLevel.Log, "Starting logging");

            AddToLog(LogLevel.Log, "Detecting system..");

            AddToLog(LogLevel.Log, string.Format("Running on '{0}' under OS '{1}' using account '{2}'", Environment.MachineName, Environment.OSVersion, Environment.UserName));

            AddToLog(LogLevel.Log, string.Format("System info: Cores: {0}", Environment.ProcessorCount));

            AddToLog(LogLevel.Log, string.Format("Running in '{0}'", Environment.CurrentDirectory));

            if (Environment.CurrentDirectory != Path.GetDirectoryName(caller.Location))
            {
                AddToLog(LogLevel.Log, string.Format(".exe located at '{0}'", Path.GetDirectoryName(caller.Location)));
            }

            AddToLog(LogLevel.Log, string.Format("Storing log at '{0}'", LoggingPath));

            AddToLog(LogLevel.Log, "Detection finished..");

            AddToLog(LogLevel.Log, caller.GetName().Name + " v" + caller.GetName().Version.ToString(4));
            AddToLog(LogLevel.Log, "=============================================");
        }

        /// <summary>
        /// Closes the log.
        /// </summary>
        public void CloseLog()
        {


            if (logIsOpen)
            {
                logIsOpen = false;

                AddToLog(LogLevel.Log, "End of session." + Environment.NewLine);

                if (loggerType == LoggerType.InstanceOriented)
                {
                    string seperator = Environment.NewLine + "======================================================================" + Environment.NewLine + Environment.NewLine;
                    File.AppendAllText(Path.Combine(LoggingPath, "all.log"), File.ReadAllText(Path.Combine(LoggingPath, "core.log")) + seperator);
                }
            }
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="Logger"/> is reclaimed by garbage collection.
        /// </summary>
        ~Logger()
        {
            CloseLog();
        }

        /// <summary>
        ///     Adds an entry to logfile
        /// </summary>
        /// <param name="lvl">Level associated with output (LoggingLevel)</param>
        /// <param name="message">Messqage to be logged</param>
        public void AddToLog(LogLevel lvl, string message)
        {
            if (!String.IsNullOrEmpty(message))
            {
                PerformLogging(lvl, message);
            }
        }

        private void PerformLogging(LogLevel lvl, string message)
        {
            string level;

            switch (lvl)
            {
                case LogLevel.Log:
                    level = "LOG";
                    break;
                case LogLevel.Warning:
                    level = "WRN";
                    break;
                case LogLevel.Error:
                    level = "ERR";
                    break;
                default:
                    level = "NA";
                    break;
            }

            String entry = string.Format("{0} {1}: {2}", level, GetTime(), message) + Environment.NewLine;

            if (OnLogNotify != null) OnLogNotify(entry, EventArgs.Empty);

            Store(LoggingPath, entry);

        }

        /// <summary>
        ///     Adds an entry to logfile with formated message
        /// </summary>
        /// <param name="lvl">Level associated with output (LoggingLevel)</param>
        /// <param name="formatedMessage">Message format</param>
        /// <param name="args">Message arguments to be replaced</param>
        public void AddToLog(LogLevel lvl, string formatedMessage, params object[] args)
        {
            if (!String.IsNullOrEmpty(formatedMessage))
            {
                // Without arguments the message is logged as it is, braces included.
                PerformLogging(lvl, args == null || args.Length == 0 ? formatedMessage : String.Format(formatedMessage, args));
            }
        }

        private string GetStackTraceInfo()
        {
            StackTrace st = new StackTrace();
            string typename = st.GetFrame(4).GetMethod().DeclaringType.Name;
            string methodname = st.GetFrame(4).GetMethod().Name;
            Int32 thread = Thread.CurrentThread.ManagedThreadId;
            return string.Format("[Type: {0,-15}] [Method: {1,-25}] [ThreadId: {2,-3}]", typename, methodname, thread);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0"), SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "DRARILIA try")]
        private void Store(string LoggingPath, string entry)
        {
            if (!String.IsNullOrEmpty(LoggingPath) && !String.IsNullOrEmpty(entry))
            {
                lock (lockObject)
                {
                    switch (loggerType)
                    {

                        case LoggerType.DayBased:
                            DateTime tmp = DateTime.Now;
                            File.AppendAllText(Path.Combine(LoggingPath, string.Format("{0}_{1:00}_{2:00}.log", tmp.Year, tmp.Month, tmp.Day)), entry);
                            if (OutputDebugInfo) File.AppendAllText(Path.Combine(LoggingPath, string.Format("{0}_{1:00}_{2:00}_DEBUG.log", tmp.Year, tmp.Month, tmp.Day)), GetStackTraceInfo() + " " + entry);
                            break;
                        case LoggerType.InstanceOriented:

                            File.AppendAllText(Path.Combine(LoggingPath, "core.log"), entry);
                            if (OutputDebugInfo) File.AppendAllText(Path.Combine(LoggingPath, "debug.log"), GetStackTraceInfo() + " " + entry);
                            break;
                    }
                }
            }
        }

        private string GetTime()
        {
            DateTime tmp = DateTime.Now;
            return (string.Format("{0:00}:{1:00}:{2:00}", tmp.Hour, tmp.Minute, tmp.Second));
        }

        private static object lockObject = new object();
        private bool logIsOpen = false;

        public enum LoggerType { DayBased, InstanceOriented, File = InstanceOriented };

        private LoggerType loggerType;
    }

    /// <summary>
    /// Marks different output levels mainly used while logging
    /// </summary>
    public enum LogLevel { Log, Warning, Error, Info = Log, Normal = Log, DEBUG = Log, INFO = Log, WARNING = Warning, Critical = Error, ERROR = Error }
}
