/*
 * Wraps log4net for the application. Messages can be prefixed with a method name taken from the
 * call stack. They are written through the log4net logger of Static.Logger and kept in an
 * in-memory history of at most 50 entries, which bug reports read. Configuration comes from the
 * application's XML config, and portable installs redirect the file appender to the app data
 * folder.
 */
using AlbeLix.Interfaces;
using AlbeLix.Tools.Application;
using AlbeLix.Tools.ProcessTools;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;


namespace PelbeLio
{
	public class DefaultLogger: AlbeLix.Interfaces.ILog
	{
        public String loggingFormat = "[{0} {1}.{2}]: {3}";
        public String loggingFormatWithoutMetadata = "[Method {0}]: {1}";

        private log4net.ILog _logger;
        public log4net.ILog Logger { get { return _logger; } }


        public bool _loggingTurnedOn = true;
        /// <summary>
        /// The number of stack frames skipped when a method name is looked up; frame 0 is the
        /// method that creates the StackFrame.
        /// </summary>
        static int stackPeek = 2;

        Queue<string> _logHistory;

		
		public DefaultLogger ()
        {
            InitLogging(typeof(DefaultLogger));
        }

        /// <summary>
        /// Configure must run before GetLogger and before any appender is renamed, because it loads
        /// the appenders from the application configuration.
        /// </summary>
        internal void InitLogging(Type type)
        {
            // LOG4NET
            log4net.Config.XmlConfigurator.Configure();
            _logger = log4net.LogManager.GetLogger(type);
            if (ApplicationTools.IsPortable)
            {
                ChangeLogFileName("RollingFileAppender", Path.Combine(ApplicationTools.GetAppDataPath(), "logfile.log"));
            }
            _logger.Info("Logger Initialized");
            // END LOG4NET
        }


        /// <summary>
        /// Changes the log file name of an appender
        /// </summary>
        /// <param name="appenderName">The name specified in the log configuration file</param>
        /// <param name="newFilename">The new filename, including location path</param>
        /// <returns>Whether the appender was found and successfully changed</returns>
        public bool ChangeLogFileName(string appenderName, string newFilename)
        {
            var rep = LogManager.GetRepository();
            // Only the first appender with this name that is a FileAppender is changed, and
            // ActivateOptions makes it reopen at the new path.
            foreach (IAppender appender in rep.GetAppenders().Where(appender => appender.Name.Equals(appenderName))
                .Where(appender => appender is FileAppender))
            {
                var fileAppender = appender as FileAppender;
                fileAppender.File = newFilename;
                fileAppender.ActivateOptions();
                return true;
            }
            return false;
        }

        public void Log()
        {
        }


        public Queue<string> LogHistory
        {
            get { return _logHistory ?? (_logHistory = new Queue<string>()); }
            set { _logHistory = value; }
        }

        /// <summary>
        /// Logs a string and automatically determines the method name from which this call was made.
        /// </summary>
        public void Log(string s)
        {
            // Takes the method two frames above this one and passes it to LogFormat as the only
            // parameter, giving "[Method Name]: message" before LogFormat adds its own frame.
            LogFormat(s, new StackFrame(stackPeek).GetMethod().Name);
        }


        /// <summary>
        /// Writes Message into log, to the debug console and the save log string.
        /// </summary>
        public void Log(string s, StackFrame callingStackFrame = null, bool forceWritingInLogFile = false)
        {
            if (callingStackFrame != null)
            {
                string method = callingStackFrame.GetMethod().Name;
                int lineNumber = callingStackFrame.GetFileLineNumber();
                Type type = callingStackFrame.GetMethod().DeclaringType;
                // Frames made with new StackFrame(int) carry no file information, so their line
                // number is 0 and the shorter format is used.
                if (lineNumber == 0)
                {
                    s = string.Format(loggingFormatWithoutMetadata, method, s);
                }
                else
                {
                    s = string.Format(loggingFormat, lineNumber, type, method, s);
                }
            }
            logFinal(s, forceWritingInLogFile);
        }

        private void logFinal(string s, bool forceWritingInLogFile = false)
        {
            // In design mode, messages go only to the console and skip the history.
            if (ProcessHelper.IsInDesignMode)
            {
                Console.WriteLine(s);
                return;
            }

            if (LoggingTurnedOn || forceWritingInLogFile)
            {
                // Writes through the global logger's log4net instance, not this object's own; the
                // cast assumes Static.Logger is a DefaultLogger.
                if (Static.Logger != null)
                {
                    (Static.Logger as DefaultLogger).Logger.Info(s);
                }
            }

            lock (LogHistory)
            {
                // Dropping the oldest entry once 50 are held keeps the history at 50 after the
                // Enqueue.
                if (LogHistory.Count > 49)
                {
                    LogHistory.Dequeue();
                }
                LogHistory.Enqueue(s);
            }
        }

        public bool LoggingTurnedOn
        {
            get { return _loggingTurnedOn; }
            set { this._loggingTurnedOn = value; }
        }

        public void LogFormat(String tobeloggedstring, params string[] parameters)
        {
            StackFrame stackFrame = new StackFrame(stackPeek);
            // The message is appended after the caller's parameters. With one parameter "Foo" and
            // message "x", the format yields "[Method Foo]: x".
            int length = parameters.Length + 1;
            Array.Resize(ref parameters, length);
            parameters[(length - 1)] = tobeloggedstring;
            String s = string.Format(loggingFormatWithoutMetadata, parameters);
            Log(s, stackFrame);
        }

        public void Log(Exception ex)
        {
            StackFrame frame = new StackFrame(stackPeek);
            // These are forced writes, so exceptions reach the log file even when logging is
            // turned off. Each exception gives two entries: the type with its message, then the
            // stack trace.
            Log(ex.GetType() + ", " + ex.Message, frame, true);
            Log(ex.StackTrace, frame, true);
        }
	}
}
