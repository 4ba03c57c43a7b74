/*
 * Holds the logger for the whole process, which falls back to a NullLogger that does nothing, and
 * a base class whose Log overloads all lead to one path. Category enums become strings, and
 * exceptions are flattened into the message and stack-trace fields of a LogItem. The item's
 * display text is then built, and only after that is the abstract PreparedLog called, which
 * subclasses implement to write the entry.
 */
using System;
using System.Threading;

namespace Lantalix.Util.Logging
{
    /// <summary>
    /// The global logging provider.
    /// A default NullLogger is initialised, in order to return a fake when
    /// no logger has been set.
    /// </summary>
    public static class LoggerService
    {
        static LoggerService()
        {
            Logger = new NullLogger();
        }
        public static ILogger Logger { get; private set; }

        /// <summary>
        /// Sets the logging implementation.
        /// </summary>
        /// <param name="loggerImplementation">Selected logger. If <seealso cref="NullLogger" /> is desired,
        /// please use the provided class.</param>
        public static void SetLogger(ILogger loggerImplementation)
        {
            // Passing null resets the logger to a NullLogger, so Logger is never null after this
            // call.
            Logger = loggerImplementation ?? new NullLogger();
        }

    }

    /// <summary>
    /// Main providing class for logging.
    /// If you happen to do your own, please consider descending from this class, to
    /// prepare your code for future expansion of LoggerService.
    /// </summary>
    public abstract class LoggerBase : ILogger
    {

        /// <summary>
        /// SetSeverityThreshold stores its value here, but LoggerBase itself never reads it, so any
        /// filtering is left to subclasses.
        /// </summary>
        protected Severity SeverityThreshold;

        /// <summary>
        /// Log the passed exception.
        /// </summary>
        public void Log(Category category, Exception exception)
        {
            // Requires a non-null exception: its Message becomes the log message, and severity is
            // always error.
            Log(category, exception, exception.Message, Severity.error);
        }

        /// <summary>
        /// Log the exception with a message.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="message">The message.</param>
        public void Log(Category category, Exception exception, string message)

        {
            Log(category, exception, message, Severity.error);
        }

        public void Log(Category category, string message, Severity severity)
        {
            Log(category, null, message, severity);
        }

        public void Log(Category category, Exception exception, string message, Severity severity)
        {
            Log(category.ToString(), exception, message, severity);
        }

        public void Log(string category, Exception exception, string message, Severity severity)
        {
            // Thread aborts, and reflection invocation wrappers around an ObjectDisposedException,
            // are dropped without logging anything.
            if (exception != null && (exception is ThreadAbortException || (exception is System.Reflection.TargetInvocationException && exception.InnerException != null &&
                exception.InnerException is ObjectDisposedException))
               )
            {
                return;
            }
            LogItem item = new LogItem()
            {
                Message = message,
                Severity = severity,
                Category = category
            };
            if (exception != null)
            {
                item.ErrorMessage = exception.Message;
                if (exception.InnerException != null)
                {
                    // Only one level of inner exception is recorded. For example, messages "A" and
                    // "B" give "A inner: B.".
                    item.ErrorMessage += @" inner: " + exception.InnerException.Message + ".";
                }
                item.ErrorStacktrace = exception.StackTrace;
            }
            Log(item);
        }

        /// <summary>
        /// Log the item. Logger implementations must NULL check item.
        /// </summary>
        public void Log(LogItem item)
        {
            // LogMessage is built before dispatch because PreparedLog implementations write that
            // field rather than Message. The returned string is discarded.
            item.ToLogMessage();
            PreparedLog(item);
        }

        public abstract void PreparedLog(LogItem item);

        public virtual void SetSeverityThreshold(Severity severity)
        {
            SeverityThreshold = severity;
        }

    }
}
