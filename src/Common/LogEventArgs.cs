/*
 * Carries one log event's exception, message and level to the Logger handlers; the shorter
 * constructors chain to the full one.
 */
using System;

namespace ValleVik.Common {
    
    /// <summary>
    /// Event arguments, which are used to report an event in the Logger
    /// </summary>
    public class LogEventArgs : EventArgs {
        public Exception UnderlyingException;
        public string Message;
        public ErrorLevel Level;
        public LogEventArgs(Exception e, string msg, ErrorLevel l) {
            UnderlyingException = e;
            Message = msg;
            Level = l;
        }

        public LogEventArgs(Exception e, ErrorLevel l) : this(e, string.Empty, l) { }

        /// <summary>
        /// An exception alone is logged at Error level with an empty message; a message alone gets
        /// Message level and a null exception.
        /// </summary>
        public LogEventArgs(Exception e) : this(e, ErrorLevel.Error) { }

        public LogEventArgs(string msg) : this(msg, ErrorLevel.Message) { }

        public LogEventArgs(string msg, ErrorLevel l) : this(null, msg, l) { }
    }
}
