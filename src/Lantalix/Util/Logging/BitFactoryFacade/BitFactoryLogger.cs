/*
 * Adapts BitFactory.Logging loggers to the ILogger interface and offers factory methods for
 * single-file, size-rolling, date-rolling, per-category daily and system event log targets. Each
 * entry is passed on with its category and its prebuilt LogMessage, and the two severities map to
 * BitFactory's Debug and Error levels. Filtering by severity is left to the wrapped BitFactory
 * logger's own threshold.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using BitFactory.Logging;
using LicenseManager;
using Logger = BitFactory.Logging.Logger;

namespace Lantalix.Util.Logging.BitFactoryFacade
{
    public class BitFactoryLogger : LoggerBase
    {
        private readonly object _thisLock = new object();
        private Logger _logger;
        private static readonly Random RandomDelay = new Random();
        private string _category;
        private Queue<LogItem> _dumpQueue;
        private volatile bool _isLogging;

        public BitFactoryLogger(Logger logger, string category = "")
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }
            this.Logger = logger;
            _category = category;
            _dumpQueue = new Queue<LogItem>();
        }

        public Logger Logger
        {
            get => _logger;
            private set => _logger = value;
        }


        /// <summary>
        /// Any severity other than debug is written as Error. The lock only orders writes made
        /// through this wrapper, not through other wrappers that share the same BitFactory logger.
        /// </summary>
        public override void PreparedLog(LogItem item)
        {
            lock (_thisLock)
            {
                Logger.Log(item.Severity == Severity.debug ? LogSeverity.Debug : LogSeverity.Error, item.Category, item.LogMessage);
            }

        }

        public override void SetSeverityThreshold(Severity severity)
        {
            this.Logger.SeverityThreshold = severity == Severity.debug ? LogSeverity.Debug : LogSeverity.Error;
        }

        public static ILogger CreateSingleFileLogger(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }
            return new BitFactoryLogger(new FileLogger(fileName));
        }

        public static ILogger CreateRollingFileLogger(string baseFileName, long maxFileSize)
        {
            if (baseFileName == null)
            {
                throw new ArgumentNullException(nameof(baseFileName));
            }
            // File names come from WithRollOverPlaceholder, so "log.txt" rolls over into "log.%d.txt".
            // maxFileSize is passed on without any check.
            var strategy = new RollingFileLogger.RollOverSizeStrategy(baseFileName.WithRollOverPlaceholder(), maxFileSize);
            return new BitFactoryLogger(new RollingFileLogger(strategy));
        }

        public static ILogger CreateRollingFileLogger(string baseFileName, string dateFormat)
        {
            // Rolls over by date using dateFormat, with the same ".%d" insertion into baseFileName
            // as the size-based overload.
            var strategy = new RollingFileLogger.RollOverDateStrategy(baseFileName.WithRollOverPlaceholder(), dateFormat);
            return new BitFactoryLogger(new RollingFileLogger(strategy));
        }

        public static void CreateCategorisedLoggers(string path, string[] categories, out Dictionary<string, ILogger> loggers)
        {
            loggers = new Dictionary<string, ILogger>();
            // A duplicate category makes Dictionary.Add throw, and the caller then gets no loggers
            // back.
            foreach (string category in categories)
            {
                loggers.Add(category, CreateCategorisedLogger(path, category));
            }
        }

        public static ILogger CreateCategorisedLogger(string path, string category)
        {
            var catFilter = new LogEntryCategoryFilter(true);
            catFilter.AddCategory(category);
            // Each category gets its own daily file under path, named with the category and the
            // current Windows user name: for category Audit, Audit_Log_{user}_%d.txt with
            // dd.MM.yyyy dates.
            var logger = new RollingFileLogger(new RollingFileLogger.RollOverDateStrategy($@"{path}\{category}_Log_{Environment.UserName}_%d.txt", "dd.MM.yyyy"))
            {
                Filter = catFilter
            };
            // Replaces the default layout with a timestamp to five fractional digits, then the
            // message, then BitFactory's {Elements} placeholder on the next line.
            logger.Formatter.FormatString = "{Timestamp:yyyy-MM-dd HH:mm:ss.fffff}: {Message}\r\n{Elements}";
            return new BitFactoryLogger(logger, category);
        }

        public static string GetFilename(string logFolder, Category cat)
        {
            // Only builds a path and creates nothing. The date part is the current local date, so
            // calls made on different days give different files.
            return $@"{logFolder}\{cat}-logfile_{DateTime.Now:yyyy-MM-dd}.log";
        }

        public static ILogger CreateSysEventLogger(EventLog log)
        {
            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }
            return new BitFactoryLogger(new EventLogLogger(log));
        }

    }
}
