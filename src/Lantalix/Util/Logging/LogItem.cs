/*
 * Carries one log entry's fields and renders them into LogMessage, which the logging backends
 * write. ToLogMessage gives a short timestamped form with an optional starred error block, while
 * ToLongLogMessage gives a multi-line block with every field. Each render overwrites LogMessage,
 * so whichever ran last decides what gets written.
 */
using System;
using System.Text;

namespace Lantalix.Util.Logging
{
    public class LogItem : ICloneable
    {

        private string _title;
        private string _message;

        private string _errorMessage;
        private string _errorStacktrace;

        private string _category;
        private int _priority;
        private int _eventid;

        private Severity _severity;

        private DateTime _timestamp;

        private string _logMessage;

        /// <summary>
        /// Category and EventId keep their default values here, so Category is null until it is
        /// set.
        /// </summary>
        public LogItem()
        {
            this.Title = string.Empty;
            this.Message = string.Empty;
            this.ErrorMessage = string.Empty;
            this.ErrorStacktrace = string.Empty;
            this.Severity = Severity.debug;
            this.Priority = -1;
            this.TimeStamp = DateTime.Now;
        }

        /// <summary>
        /// Title for the log entry
        /// </summary>
        public string Title
        {
            get => _title;
            set => _title = value;
        }

        /// <summary>
        /// Message body for the log entry
        /// </summary>
        public string Message
        {
            get => _message;
            set => _message = value;
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => _errorMessage = value;
        }

        public string ErrorStacktrace
        {
            get => _errorStacktrace;
            set => _errorStacktrace = value;
        }

        public string Category
        {
            get => _category;
            set => _category = value;
        }

        public int Priority
        {
            get => _priority;
            set => _priority = value;
        }

        /// <summary>
        /// Event Id
        /// </summary>
        public int EventId
        {
            get => _eventid;
            set => _eventid = value;
        }

        /// <summary>
        /// Information for the log entries
        /// </summary>
        public Severity Severity
        {
            get => _severity;
            set => _severity = value;
        }

        /// <summary>
        /// Timestamp
        /// </summary>
        public DateTime TimeStamp
        {
            get => _timestamp;
            set => _timestamp = value;
        }

        /// <summary>
        /// Only the two render methods set this, so it is null until one of them runs.
        /// </summary>
        public string LogMessage
        {
            get => _logMessage;
            private set => _logMessage = value;
        }

        /// <summary>
        /// Clone method
        /// </summary>
        public object Clone()
        {
            // Copies every field except ErrorMessage, ErrorStacktrace and LogMessage. The clone's
            // error fields go back to the constructor's empty strings, and its LogMessage is null
            // until it is rendered again.
            return new LogItem
            {
                Title = Title,
                Message = Message,
                EventId = EventId,
                Severity = Severity,
                Priority = Priority,
                TimeStamp = TimeStamp,
                Category = Category
            };
        }

        public string ToLogMessage()
        {

            var sb = new StringBuilder();
            // TimeStamp is formatted with the current culture's default pattern, so the text
            // differs between machines.
            sb.AppendFormat("{0} - {1}", TimeStamp, Message);
            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                sb.AppendLine();
                // The error block sits between two lines of 20 asterisks. The closing line has no
                // line break after it, so the result never ends in one.
                sb.AppendLine("".PadRight(20, '*'));
                sb.AppendLine(ErrorMessage);
                sb.AppendLine(ErrorStacktrace);
                sb.Append("".PadRight(20, '*'));
            }
            LogMessage = sb.ToString();
            return LogMessage;
        }

        public string ToLongLogMessage()
        {
            var sb = new StringBuilder();
            sb.AppendLine();
            // The header is as wide as the title, but at least 20: a 35-character title gives 35
            // asterisks, and a null or short title gives 20.
            int headlength = Math.Max(Title?.Length ?? 0, 20);
            sb.AppendLine("".PadRight(headlength, '*'));
            if (!string.IsNullOrEmpty(Title))
                sb.AppendLine(Title);
            // Unlike the short form, this uses an explicit pattern with five fractional-second
            // digits.
            sb.AppendLine(TimeStamp.ToString("yyyy.MM.dd HH:mm:ss.fffff"));
            sb.AppendLine(Category);
            sb.AppendLine($"Severity: {Severity}");
            sb.AppendLine($"EventId: {EventId}");
            sb.AppendLine($"Priority: {Priority}");
            sb.AppendLine(Message);
            // Only the error message is included here; the stack trace appears only in the short
            // form.
            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                sb.AppendLine("--- Error Message follows ---");
                sb.AppendLine(ErrorMessage);
            }
            sb.AppendLine("".PadRight(headlength, '*'));
            sb.AppendLine("");
            LogMessage = sb.ToString();
            return LogMessage;
        }
    }
}
