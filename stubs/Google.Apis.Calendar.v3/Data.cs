// Stand-in for the data types of the Google Calendar API v3 client library (namespace
// Google.Apis.Calendar.v3.Data), read from the local account file by the stand-in CalendarService.
// Only the members the Google calendar plug-in reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3.Data
{
    public class Colors
    {
        public IDictionary<string, ColorDefinition> Calendar { get; set; }
    }

    public class ColorDefinition
    {
        /// <summary>"#rrggbb".</summary>
        public string Background { get; set; }
    }

    public class CalendarList
    {
        public IList<CalendarListEntry> Items { get; set; }
    }

    public class CalendarListEntry
    {
        public string Id { get; set; }

        public string Summary { get; set; }

        public string ColorId { get; set; }
    }

    public class Events
    {
        public IList<Event> Items { get; set; }
    }

    public class Event
    {
        public string Id { get; set; }

        public string Summary { get; set; }

        public string Description { get; set; }

        public string Location { get; set; }

        public EventDateTime Start { get; set; }

        public EventDateTime End { get; set; }
    }

    public class EventDateTime
    {
        /// <summary>RFC 3339 time with offset, e.g. "2025-03-10T09:00:00+01:00"; none for an all-day event.</summary>
        [JsonProperty("dateTime")]
        public string DateTimeRaw { get; set; }

        /// <summary>The time of <see cref="DateTimeRaw"/> as local time.</summary>
        [JsonIgnore]
        public DateTime? DateTime => DateTimeRaw == null ? (DateTime?)null : System.DateTime.Parse(DateTimeRaw, CultureInfo.InvariantCulture);

        /// <summary>"yyyy-MM-dd" of an all-day event.</summary>
        public string Date { get; set; }
    }
}
