/*
 * Sends each log item to the one logger registered under the item's category string, after a
 * filter on the composite's own threshold. Setting the threshold also passes it on to every
 * registered logger. A shared lock keeps dispatch and threshold changes from running at the same
 * time over the dictionary.
 */
using System.Collections.Generic;

namespace Lantalix.Util.Logging
{
    public class CompositeLogger : LoggerBase
    {
        private readonly object _thisLock = new object();
        private Severity _severityThreshold = Severity.error;
        private Dictionary<string, ILogger> _loggers;

        public CompositeLogger()
        {
            this.Loggers = new Dictionary<string, ILogger>();
        }

        public CompositeLogger(Dictionary<string, ILogger> loggers)
        {
            this.Loggers = loggers ?? new Dictionary<string, ILogger>();
        }

        public Dictionary<string, ILogger> Loggers
        {
            get => _loggers;
            private set => _loggers = value;
        }


        public override void PreparedLog(LogItem item)
        {
            // Unless the threshold is debug, only error items pass. Items whose category has no
            // registered logger are dropped without notice.
            if (item != null && (_severityThreshold == Severity.debug || item.Severity == Severity.error))
            {
                lock (_thisLock)
                {
                    if (this.Loggers.ContainsKey(item.Category))
                    {
                        this.Loggers[item.Category].PreparedLog(item);
                    }
                }
            }
        }

        public override void SetSeverityThreshold(Severity severity)
        {
            // This is assigned outside the lock, so a PreparedLog running at the same time may
            // still filter with the previous value.
            _severityThreshold = severity;

            lock (_thisLock)
            {
                foreach (ILogger logger in this.Loggers.Values)
                {
                    logger.SetSeverityThreshold(severity);
                }
            }
        }
    }
}
