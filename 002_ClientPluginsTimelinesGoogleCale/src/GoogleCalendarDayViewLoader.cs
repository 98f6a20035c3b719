/*
 * Loads calendar activities for several timelines on a background task and reports them through a
 * callback. BeginLoad returns at once. The task then walks the timeline keys, and for each one
 * LoadDayViewForTimeline queries the importer over the whole requested range and calls
 * onLoadComplete with a one-entry dictionary. A failure for one timeline is reported with a null
 * result and its exception. Anything that escapes that handling is reported for every timeline at
 * once by SetDefaultResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Folders;


namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class GoogleCalendarDayViewLoader : IDayViewLoader
	{
		private readonly ITimelineEntityFactory timelineEntityFactory;

		private readonly GoogleCalendarImporter googleCalendarImporter;

		public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
		{
			this.timelineEntityFactory = timelineEntityFactory;
			this.googleCalendarImporter = googleCalendarImporter;
		}

		public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
		{
			System.Threading.Tasks.Task.Factory.StartNew(delegate
			{
				try
				{
					foreach (var timeline in timelinesWithTimestamps.Keys)
					{
						LoadDayViewForTimeline(fromLocalTime, toLocalTime, onLoadComplete, timeline);
					}
				}
				catch (Exception e)
				{
					// Reached only when something escapes the per-timeline handler, such as the
					// callback itself throwing, so timelines that were already reported receive a
					// second callback with null results.
					this.SetDefaultResult(timelinesWithTimestamps, onLoadComplete, e);
				}
			});

		}

		void LoadDayViewForTimeline(DateTime fromLocalTime,
			DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete, Timeline timeline)
		{
			try
			{
				var calendarTimeline = (GoogleCalendarTimeline)timeline;
				var activities =
					this.googleCalendarImporter.GetActivities(calendarTimeline.InputPassword,
						() => this.timelineEntityFactory.Create<Group>(timeline),
						() => this.timelineEntityFactory.Create<Activity>(timeline), calendarTimeline.CalendarsToShow, fromLocalTime,
						toLocalTime);

				// Activities are reported with an empty folder array and a null third argument.
				onLoadComplete(new Dictionary<Timeline, DayViewLoadResult>
							{
								{
									timeline,
									new DayViewLoadResult(activities, new Folder[0], null)
								}
							}, null);
			}
			catch (Exception e)
			{
				// Keeps one failing timeline from stopping the others, including a timeline that
				// is not a GoogleCalendarTimeline and fails the cast.
				onLoadComplete(new Dictionary<Timeline, DayViewLoadResult>
							{
								{
									timeline,
									null
								}
							}, e);
			}
		}
		
		#region Default load result
		
		private void SetDefaultResult(IEnumerable<KeyValuePair<Timeline, object>> timelinesWithTimestamps, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete, Exception defaultException = null)
		{
			var defaultResults = timelinesWithTimestamps.ToDictionary(t => t.Key, t => null as DayViewLoadResult);

			onLoadComplete(defaultResults, defaultException);
		}

		#endregion
	}
}
