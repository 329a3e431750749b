/*
 * Routes log calls to subscribed handlers through one shared instance and turns calls at or above
 * a threshold level into exceptions. Every Error, Warn and Info overload ends in LogEvent, which
 * first raises the LogHandler event and then compares the level with ExceptionThreshold. The
 * threshold starts at Error and an equal level counts, so by default an Error call throws after
 * the handlers have seen it.
 */
using System;

namespace ValleVik.Common {
    /// <summary> Logging Class for ValleVik.
    /// 
    /// Use Like this:
    /// 
    /// Logger.Log.Error("your message");
    /// 
    /// or to tie into your logging module:
    /// 
    /// Logger.Log.LogHandler += new Logger.LogEventHandler(function);
    /// 
    /// where function is an event handler of delegate type
    /// 
    /// delegate void Logger.LogEventHandler(object sender, Logger.LogEventArgs e);
    /// 
    /// LogEventArgs is defined in LogEventArgs.cs
    /// 
    /// </summary>
    /// 
    public class Logger {
        #region Event Declarations
        public delegate void LogEventHandler(object sender, LogEventArgs e);
        #endregion

        #region Private Fields
        // static fields
        private static Logger log;

        // private class fields
        private LogEventHandler logHandlers;
        private ErrorLevel exceptionThreshold = ErrorLevel.Error;
        #endregion

        #region Private Methods

        private Logger() {
        }

        private void RaiseEvent(object s, LogEventArgs e) {
            // The delegate is null while no handler is subscribed, so invoking it without this
            // check would throw a NullReferenceException.
            if (logHandlers != null) {
                logHandlers(s, e);
            }
        }

        /// <summary>
        /// Created lazily on first read. Assigning replaces the shared instance; assigning null
        /// makes the next read create a fresh logger with no handlers and the default threshold.
        /// </summary>
        public static Logger Log {
            get {
                if (log == null)
                    log = new Logger();
                return log;
            }
            set {
                log = value;
            }
        }
        #endregion

        #region Public Properties

        public ErrorLevel ExceptionThreshold {
            get {
                return exceptionThreshold;
            }
            set {
                exceptionThreshold = value;
            }
        }

        public event LogEventHandler LogHandler {
            add { logHandlers += value; }
            remove { logHandlers -= value; }
        }
        #endregion

        #region Public Methods
        public void Error(string msg) {
            Error(null, msg, null);
        }

        public void Error(object s, string msg) {
            Error(s, msg, null);
        }

        public void Error(object s, Exception e) {
            Error(s, string.Empty, e);
        }

        public void Error(object s, string msg, Exception e) {
            LogEvent(s, msg, e, ErrorLevel.Error);
        }

        public void Warn(object s, string msg) {
            Warn(s, msg, null);
        }

        public void Warn(object s, string msg, Exception e) {
            LogEvent(s, msg, e, ErrorLevel.Warn);
        }

        public void Info(object s, string msg) {
            LogEvent(s, msg, null, ErrorLevel.Message);
        }
        #endregion

        /// <summary>
        /// Handlers run before the threshold check, so they see the event even when it is then
        /// thrown as an exception that carries msg and e.
        /// </summary>
        public void LogEvent(object s, string msg, Exception e, ErrorLevel l) {
            RaiseEvent(s, new LogEventArgs(e, msg, l));
            if (l >= exceptionThreshold) {
                throw new JALTETORException(msg, e);
            }
        }
    }
}
