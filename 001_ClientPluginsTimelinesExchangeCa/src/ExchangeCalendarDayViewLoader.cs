/*
 * Loads the whole from–to window per timeline through the importer, all on one started task.
 * BeginLoad therefore returns at once, and onLoadComplete is called from that task rather than
 * from the caller. LoadDayViewForTimeline catches its own failures, so the outer catch only sees
 * errors outside a single timeline's load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Folders;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Loads on a background task and reports each timeline on its own; a failing timeline gets a
    /// null result with its exception and does not stop the others.
    /// </summary>
    public class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly ExchangeCalendarImporter exchangeCalendarImporter;

        public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, ExchangeCalendarImporter exchangeCalendarImporter)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.exchangeCalendarImporter = exchangeCalendarImporter;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // The task is not returned, so callers learn of completion only through
            // onLoadComplete.
            Task.Factory.StartNew(delegate
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                        LoadDayViewForTimeline(fromLocalTime, toLocalTime, onLoadComplete, timeline);
                }
                catch (Exception e)
                {
                    // Every timeline in the request is mapped to null here and sent in one call
                    // with the exception.
                    onLoadComplete(timelinesWithTimestamps.ToDictionary(t => t.Key, t => null as DayViewLoadResult), e);
                }
            });
        }

        private void LoadDayViewForTimeline(DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete, Timeline timeline)
        {
            try
            {
                // The cast sits inside the try, so a timeline of another type is reported as that
                // timeline's failure.
                var activities = exchangeCalendarImporter.GetActivities((ExchangeCalendarTimeline)timeline,
                    () => timelineEntityFactory.Create<Group>(timeline),
                    () => timelineEntityFactory.Create<Activity>(timeline), fromLocalTime, toLocalTime);

                // A successful result holds the window's activities and an empty folder array.
                onLoadComplete(new Dictionary<Timeline, DayViewLoadResult> { { timeline, new DayViewLoadResult(activities, new Folder[0], null) } }, null);
            }
            catch (Exception e)
            {
                // Reporting instead of rethrowing lets the loop in BeginLoad move on to the next
                // timeline.
                onLoadComplete(new Dictionary<Timeline, DayViewLoadResult> { { timeline, null } }, e);
            }
        }
    }
}
