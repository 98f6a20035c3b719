/*
 * Converts calendar events in a time window into host timeline activities. It fetches every
 * requested calendar through the service, blocking until the result arrives. Each calendar becomes
 * one group created by the caller's factory, and each kept event becomes an activity in that
 * group, cut to the window. The array is built eagerly, so every factory call happens before the
 * method returns.
 */
using System.Linq;
using System;
using System.Threading.Tasks;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarImporter
    {
        private readonly GoogleCalendarService _googleCalendarService;

        public GoogleCalendarImporter(GoogleCalendarService googleCalendarService)
        {
            _googleCalendarService = googleCalendarService;
        }

        public Activity[] GetActivities(
            string timelineKey,
            Func<Group> createGroup,
            Func<Activity> createActivity,
            string[] calendarIds,
            DateTime from,
            DateTime to)
        {
            // Running the fetch on the thread pool and blocking on it keeps the wait off the
            // caller's synchronization context.
            return Task.Run(() => _googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds)).GetAwaiter().GetResult()
                .SelectMany(calendarGroup =>
                {
                    // A group is created for every calendar, even when none of its events pass the
                    // filter.
                    var group = createGroup();

                    group.Id = calendarGroup.Id;
                    group.Key = group.Id;
                    group.Label = calendarGroup.Title;
                    group.Color = calendarGroup.Color;

                    return calendarGroup.CalendarEvents
                        .Where(t => !t.IsAllDay || (t.StartTime <= from && t.EndTime >= to))
                        .Select(t =>
                        {
                            var activity = createActivity();

                            activity.Key = t.Id;
                            activity.Label = t.Summary;
                            // Description and location are joined with no separator. A null
                            // description adds nothing.
                            activity.Tags = t.Description + (string.IsNullOrEmpty(t.Location) ? "" : t.Location);
                            activity.Group = group;
                            if (t.IsAllDay)
                            {
                                activity.StartTime = from;
                                activity.EndTime = to;
                                activity.IsGroup = false;
                            }
                            else
                            {
                                // Clamps timed events to the window. With a window starting at
                                // 09:00, an 08:00–10:00 event becomes 09:00–10:00.
                                activity.StartTime = from > t.StartTime ? from : t.StartTime;
                                activity.EndTime = to < t.EndTime ? to : t.EndTime;
                            }

                            return activity;
                        });
                }).ToArray();
        }
    }
}
