/*
 * Reads the timeline's Outlook calendars, with its category setting, through the static importer
 * one day window at a time, from endDate back to startDate. Each day's activities are yielded
 * before the next day is read, and every day gets its own group and activity factories tied to the
 * timeline.
 */
using System.Collections.Generic;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Feeds activity searches by reading the timeline's Outlook calendars one day at a time,
    /// newest day first.
    /// </summary>
    public class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;

        public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory)
        {
            _timelineEntityFactory = timelineEntityFactory;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            // Because the method is an iterator, this cast runs, and throws for a timeline of
            // another type, only when enumeration begins.
            var calendarTimeline = (OutlookCalendarTimeline)timeline;
            for (int currentDate = endDate; currentDate >= startDate; currentDate--)
            {
                var activities = OutlookCalendarImporter.GetEvents(calendarTimeline.OutlookCalendars, calendarTimeline.UseCategories,
                    () => _timelineEntityFactory.Create<Group>(timeline),
                    () => _timelineEntityFactory.Create<Activity>(timeline),
                    Utils.DateFromTimeInt(currentDate), Utils.DateFromTimeInt(currentDate + 1));
                foreach (var activity in activities)
                {
                    yield return activity;
                }
            }
        }
    }
}
