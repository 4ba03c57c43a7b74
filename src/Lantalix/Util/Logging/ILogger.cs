using System;

namespace Lantalix.Util.Logging
{
	/// <summary>
	/// This is the interface for a logger.
	/// Note that any class implementing this interface must be thread safe.
	/// </summary>
	public interface ILogger
	{
		/// <summary>
		/// Used to specify a threshold before any messages are written to the log.
		/// Any log messages that have a severity less than the threshold will be discarded.
		/// </summary>
		/// <param name="severity">The minimum severity level for messages to be written to the log.</param>
		void SetSeverityThreshold(Severity severity);

		/// <summary>
		/// Write an exception to the log.
		/// </summary>
		/// <param name="category">The category of the message.</param>
		/// <param name="exception">The exception.</param>
		void Log(Category category, Exception exception);

        /// <summary>
        /// Write an exception with a message to the log.
        /// </summary>
        /// <param name="category">The category of the message.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="message">The message to log with the exception.</param>
        void Log(Category category, Exception exception, string message);
        
        /// <summary>
		/// Write a log message with a category and severity.
		/// </summary>
		/// <param name="category">The category of the message.</param>
		/// <param name="message">The message.</param>
		/// <param name="severity">THe severity of the message.</param>
		void Log(Category category, string message, Severity severity);

		/// <summary>
		/// Write an exception to the log with a category, message and severity.
		/// </summary>
		/// <param name="category">The category of the message.</param>
		/// <param name="exception">The exception.</param>
		/// <param name="message">The message to log with the exception.</param>
		/// <param name="severity">The severity of the message.</param>
		void Log(Category category, Exception exception, string message, Severity severity);

        /// <summary>
        /// Write an exception to the log with a category given as a string, message and severity.
        /// </summary>
        /// <param name="category"></param>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        /// <param name="severity"></param>
        void Log( string category, Exception exception, string message, Severity severity );

        /// <summary>
        /// This method allows you to log an item to the log using a single object.
        /// </summary>
        /// <param name="item">The item to be logged</param>
        void Log(LogItem item);

        /// <summary>
        /// Log an already prepared item.
        /// </summary>
        /// <param name="item"></param>
        void PreparedLog(LogItem item);
	}
}
