/*
 * Describes one licence audit record with short JSON property names, plus a converter that writes
 * its time in a fixed day-first pattern.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Infralution.Licensing
{
    public class AuditEvent
    {
        /// <summary>
        /// The time has a two-digit year, the day before the month, and no time zone, and reading
        /// the JSON back expects the same pattern.
        /// </summary>
        [JsonProperty("time"), JsonConverter(typeof(DateFormatConverter), "dd/MM/yy HH:mm:ss")]
        public DateTime EventTime { get; set; }

        [JsonProperty("max")]
        public int MaxUserCount { get; set; }

        [JsonProperty("cur")]
        public int CurrentUserCount { get; set; }

        [JsonProperty("req")]
        public int RequestedUserCount { get; set; }

        [JsonProperty("ref")]
        public int RefusedUserCount { get; set; }

        [JsonProperty("pc")]
        public string PC { get; set; }

        [JsonProperty("info")]
        public string Info { get; set; }
    }

    public class DateFormatConverter : IsoDateTimeConverter
    {
        public DateFormatConverter(string format)
        {
            base.DateTimeFormat = format;
        }
    }
}
