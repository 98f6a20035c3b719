/*
 * Turns a range of integer days into one importer call per day. Each call covers the window from
 * that day's date to the next day's, and the day's activities are yielded before the next older
 * day is read. Only the iteration order and the window are set here; the importer builds the
 * activities and their group.
 */
using System.Collections.Generic;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Feeds activity searches by reading the Exchange calendar one day at a time, newest day
    /// first, lazily.
    /// </summary>
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly ExchangeCalendarImporter exchangeCalendarImporter;

        public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, ExchangeCalendarImporter exchangeCalendarImporter)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.exchangeCalendarImporter = exchangeCalendarImporter;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            // endDate 12 and startDate 10 read days 12, 11 and 10; a start after the end yields
            // nothing.
            for (int currentDate = endDate; currentDate >= startDate; currentDate--)
            {
                // A timeline that is not an ExchangeCalendarTimeline throws when the first day is
                // read.
                var activities = exchangeCalendarImporter.GetActivities((ExchangeCalendarTimeline)timeline,
                    () => timelineEntityFactory.Create<Group>(timeline),
                    () => timelineEntityFactory.Create<Activity>(timeline),
                    Utils.DateFromTimeInt(currentDate),
                    Utils.DateFromTimeInt(currentDate + 1));
                foreach (var activity in activities)
                    yield return activity;
            }
        }
    }
}
