/*
 * Streams calendar activities for one timeline, newest date first. The importer is queried once
 * per date value, from endDate down to startDate, and each batch's activities are yielded in the
 * order the importer returns them. The factory supplies group and activity objects bound to the
 * timeline through callbacks that the importer invokes.
 */
using System.Collections.Generic;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class GoogleCalendarActivityFetcher : IActivityFetcher
	{
		private readonly ITimelineEntityFactory timelineEntityFactory;

		private readonly GoogleCalendarImporter googleCalendarImporter;

		public GoogleCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
		{
			this.timelineEntityFactory = timelineEntityFactory;
			this.googleCalendarImporter = googleCalendarImporter;
		}

		public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
		{
			// Counts down, so startDate 5 and endDate 7 query 7, 6, then 5, and a startDate above
			// endDate yields nothing. Because this is an iterator, no import runs until
			// enumeration starts, and stopping early skips the remaining dates.
			for (int currentDate = endDate; currentDate >= startDate; currentDate--)
			{
				Activity[] currentActivities =
					googleCalendarImporter.GetActivities(
						((GoogleCalendarTimeline)timeline).InputPassword,
						() =>
							this.timelineEntityFactory.Create<Group>(timeline),
						() =>
							this.timelineEntityFactory.Create<Activity>(timeline),
						((GoogleCalendarTimeline)timeline).CalendarsToShow,
						Utils.DateFromTimeInt(currentDate),
						Utils.DateFromTimeInt(currentDate + 1));
				for (int i = 0; i < currentActivities.Length; i++)
				{
					Activity currentActivity = currentActivities[i];
					yield return currentActivity;
				}
			}
		}
	}
}
