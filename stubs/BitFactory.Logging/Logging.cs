/*
 * Stand-in for BitFactory.Logging, which is not served: the loggers that BitFactoryLogger.cs calls.
 * A logger drops an entry below its SeverityThreshold or refused by its Filter, formats the rest
 * with its Formatter and writes the text to one file, to a file chosen by a roll-over strategy or
 * to an EventLog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace BitFactory.Logging
{
    /// <summary>
    /// Severity of an entry; a later member ranks higher
    /// </summary>
    public enum LogSeverity
    {
        Debug,
        Error
    }

    /// <summary>
    /// Turns an entry into text by FormatString, where {Timestamp:format}, {Message} and {Elements}
    /// (the entry's category and severity) are replaced
    /// </summary>
    public class LogEntryFormatter
    {
        public string FormatString { get; set; } = "{Timestamp:yyyy-MM-dd HH:mm:ss}: {Message}";

        internal string Format(DateTime timestamp, LogSeverity severity, object category, object message)
        {
            return Regex.Replace(FormatString, @"\{(\w+)(?::([^}]*))?\}", m =>
            {
                switch (m.Groups[1].Value)
                {
                    case "Timestamp":
                        return timestamp.ToString(m.Groups[2].Success ? m.Groups[2].Value : "G");
                    case "Message":
                        return Convert.ToString(message);
                    case "Elements":
                        return string.Format("Category: {0}, Severity: {1}", category, severity);
                    default:
                        return m.Value;
                }
            });
        }
    }

    /// <summary>
    /// Passes the entries of the added categories, or, when built with false, all others
    /// </summary>
    public class LogEntryCategoryFilter
    {
        private readonly bool _allow;
        private readonly HashSet<string> _categories = new HashSet<string>();

        public LogEntryCategoryFilter(bool allow)
        {
            _allow = allow;
        }

        public void AddCategory(object category)
        {
            _categories.Add(Convert.ToString(category));
        }

        internal bool Passes(object category)
        {
            return _categories.Contains(Convert.ToString(category)) == _allow;
        }
    }

    public abstract class Logger
    {
        private readonly object _lock = new object();

        public LogSeverity SeverityThreshold { get; set; }

        public LogEntryCategoryFilter Filter { get; set; }

        public LogEntryFormatter Formatter { get; } = new LogEntryFormatter();

        public void Log(LogSeverity severity, object category, object message)
        {
            if (severity < SeverityThreshold || (Filter != null && !Filter.Passes(category)))
                return;
            string text = Formatter.Format(DateTime.Now, severity, category, message);
            lock (_lock)
            {
                WriteText(severity, text);
            }
        }

        protected abstract void WriteText(LogSeverity severity, string text);
    }

    /// <summary>
    /// Appends each entry to one file
    /// </summary>
    public class FileLogger : Logger
    {
        private readonly string _fileName;

        public FileLogger(string fileName)
        {
            _fileName = fileName;
        }

        protected override void WriteText(LogSeverity severity, string text)
        {
            File.AppendAllText(_fileName, text + Environment.NewLine);
        }
    }

    /// <summary>
    /// Appends each entry to the file that its strategy names at that moment
    /// </summary>
    public class RollingFileLogger : Logger
    {
        private readonly RollOverStrategy _strategy;

        public RollingFileLogger(RollOverStrategy strategy)
        {
            _strategy = strategy;
        }

        protected override void WriteText(LogSeverity severity, string text)
        {
            File.AppendAllText(_strategy.CurrentFileName(), text + Environment.NewLine);
        }

        public abstract class RollOverStrategy
        {
            protected RollOverStrategy(string fileNamePattern)
            {
                FileNamePattern = fileNamePattern;
            }

            /// <summary>
            /// The file name, whose %d is replaced by the part that rolls over
            /// </summary>
            protected string FileNamePattern { get; }

            internal abstract string CurrentFileName();
        }

        /// <summary>
        /// Numbers the files from 1, moving to the next number once a file has reached the size
        /// </summary>
        public class RollOverSizeStrategy : RollOverStrategy
        {
            private readonly long _maxSize;
            private int _number = 1;

            public RollOverSizeStrategy(string fileNamePattern, long maxSize)
                : base(fileNamePattern)
            {
                _maxSize = maxSize;
            }

            internal override string CurrentFileName()
            {
                FileInfo file;
                while ((file = new FileInfo(FileNamePattern.Replace("%d", _number.ToString()))).Exists && file.Length >= _maxSize)
                    _number++;
                return file.FullName;
            }
        }

        /// <summary>
        /// Names the file by the current date in the given format
        /// </summary>
        public class RollOverDateStrategy : RollOverStrategy
        {
            private readonly string _dateFormat;

            public RollOverDateStrategy(string fileNamePattern, string dateFormat)
                : base(fileNamePattern)
            {
                _dateFormat = dateFormat;
            }

            internal override string CurrentFileName()
            {
                return FileNamePattern.Replace("%d", DateTime.Now.ToString(_dateFormat));
            }
        }
    }

    /// <summary>
    /// Writes each entry to the EventLog it is given
    /// </summary>
    public class EventLogLogger : Logger
    {
        private readonly EventLog _eventLog;

        public EventLogLogger(EventLog eventLog)
        {
            _eventLog = eventLog;
        }

        protected override void WriteText(LogSeverity severity, string text)
        {
            _eventLog.WriteEntry(text, severity == LogSeverity.Error ? EventLogEntryType.Error : EventLogEntryType.Information);
        }
    }
}
