/*
 * Loads each requested Outlook timeline's calendars for the whole from–to window on one started
 * task, then hands the activities to onLoadComplete with an empty folder array. BeginLoad returns
 * before any loading is done, and the callback runs on the task's thread.
 */
using System;
using System.Collections.Generic;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Folders;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;

        public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory)
        {
            _timelineEntityFactory = timelineEntityFactory;
        }

        /// <summary>
        /// Loads on a background task and calls onLoadComplete once per timeline; a failure is
        /// reported with a null result for that timeline.
        /// </summary>
        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            System.Threading.Tasks.Task.Factory.StartNew(delegate
            {
                // Timelines load one after another; the try sits inside the loop so one timeline's
                // failure does not stop the rest.
                foreach (var timeline in timelinesWithTimestamps.Keys)
                {
                    try
                    {
                        // Casting inside the try turns a timeline of another type into a reported
                        // failure instead of ending the task.
                        var calendarTimeline = (OutlookCalendarTimeline)timeline;
                        var activities = OutlookCalendarImporter.GetEvents(calendarTimeline.OutlookCalendars, calendarTimeline.UseCategories,
                            () => _timelineEntityFactory.Create<Group>(timeline),
                            () => _timelineEntityFactory.Create<Activity>(timeline), fromLocalTime, toLocalTime);

                        onLoadComplete(new Dictionary<Timeline, DayViewLoadResult> { { timeline, new DayViewLoadResult(activities, new Folder[0], null) } }, null);
                    }
                    catch (Exception e)
                    {
                        onLoadComplete(new Dictionary<Timeline, DayViewLoadResult> { { timeline, null } }, e);
                    }
                }
            });
        }
    }
}
