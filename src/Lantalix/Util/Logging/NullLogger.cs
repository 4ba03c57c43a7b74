/*
 * Implements ILogger with every member empty, so callers can log without checks when no real
 * logger is set up. LoggerService falls back to it at startup and whenever it is given null.
 */
namespace Lantalix.Util.Logging
{
    /// <summary>
    /// It implements ILogger directly instead of extending LoggerBase, so it never builds
    /// LogMessage and ignores severity thresholds entirely.
    /// </summary>
    public class NullLogger : ILogger
    {
        #region ILogger Members

        public void Log(string message){}
        public void Log(System.Exception exception){}

        public void Log(System.Exception exception, string message){}
        public void Log(string message, Severity severity){}

        public void Log(System.Exception exception, string message, Severity severity){}

        public void Log(Category category, string message){}
        public void Log(Category category, System.Exception exception){}
        public void Log(Category category, System.Exception exception, string message){}
        public void Log(Category category, string message, Severity severity){}

        public void Log(Category category, System.Exception exception, string message, Severity severity){}

        public void Log(string category, System.Exception exception, string message, Severity severity){}

        public void Log(LogItem item){}

        public void PreparedLog(LogItem item){}


        public void SetSeverityThreshold(Severity severity){}

        #endregion
    }
}
