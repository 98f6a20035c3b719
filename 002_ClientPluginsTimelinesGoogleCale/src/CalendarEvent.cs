/*
 * Turns a Google Calendar API event into a local event record. Timed events keep their start and
 * end converted to local time. Events given only by date get local midnight of that date and are
 * flagged as all-day.
 */
using System;
using Google.Apis.Calendar.v3.Data;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class CalendarEvent
    {
        public string Id { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public bool IsAllDay { get; set; }

        public static CalendarEvent FromGoogleEvent(Event googleEvent)
        {
            return new CalendarEvent
            {
                Id = googleEvent.Id,
                Description = googleEvent.Description,
                EndTime = (googleEvent.End.DateTime ?? DateTime.Parse(googleEvent.End.Date,null, System.Globalization.DateTimeStyles.AssumeLocal)).ToLocalTime(),
                Summary = googleEvent.Summary,
                Location = googleEvent.Location,
                IsAllDay = googleEvent.Start.DateTime == null,
                StartTime = (googleEvent.Start.DateTime ?? DateTime.Parse(googleEvent.Start.Date,null, System.Globalization.DateTimeStyles.AssumeLocal)).ToLocalTime()
            };
        }
    }
}
