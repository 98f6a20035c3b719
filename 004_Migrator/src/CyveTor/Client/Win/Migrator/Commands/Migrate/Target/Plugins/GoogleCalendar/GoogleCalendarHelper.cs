/*
 * Parses the stored text of a Google calendar timeline and reuses its calendar id as the timeline
 * key, also storing the id and name as target properties.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.GoogleCalendar;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.GoogleCalendar
{
    public static class GoogleCalendarHelper
    {
        public static bool MigrateTargetValues(string textData, out string viewTimelineKey, out Dictionary<string, object> properties)
        {
            var googleCalendarTextData = new GoogleCalendarTextData(textData);

            {
                // This replaces whatever key the caller passed in, so Google timelines on the
                // target are keyed by calendar id.
                viewTimelineKey = googleCalendarTextData.CalendarId;
                {
                    properties = new Dictionary<string, object>
                    {
                        { "CalendarId", googleCalendarTextData.CalendarId },
                        { "CalendarName", googleCalendarTextData.CalendarName },
                    };
                }
            }
            return true;
        }
    }
}
