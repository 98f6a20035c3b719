/*
 * Fetches a window's calendar items from the Exchange service using the timeline's user name and
 * decrypted password. Each item is mapped to an activity made by the caller's factory, and all of
 * them share one group built from the timeline. The array is filled before returning, so the
 * activity factory runs once per item during the call.
 */
using System;
using System.Linq;
using Oblatix.CyveTor.Common.Servers.Repositories;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Reads the calendar items of an Exchange timeline for a period as activities of one group,
    /// clipped to the period; all-day items cover the whole period and are inactive.
    /// </summary>
    public class ExchangeCalendarImporter
    {
        private readonly IPasswordEncryptor passwordEncryptor;

        public ExchangeCalendarImporter(IPasswordEncryptor passwordEncryptor)
        {
            this.passwordEncryptor = passwordEncryptor;
        }

        public Activity[] GetActivities(ExchangeCalendarTimeline timeline, Func<Group> createGroup, Func<Activity> createActivity, DateTime from, DateTime to)
        {
            var items = ExchangeCalendarService.GetCalendarItems(timeline.Username, passwordEncryptor.Decrypt(timeline.EncryptedPassword), from, to);

            // Created once per GetActivities call; Name and SourceId both take the user name.
            var group = createGroup();
            group.Name = timeline.Username;
            group.SourceId = timeline.Username;
            group.DisplayName = timeline.DisplayName;
            group.Color = timeline.Color;

            return items.Select(item =>
            {
                var activity = createActivity();
                // An item without an ItemId gets a null SourceId.
                activity.SourceId = item.ItemId?.Id;
                activity.DisplayName = item.Subject;
                activity.Description = item.Location;
                activity.Group = group;
                if (item.IsAllDayEvent)
                {
                    activity.From = from;
                    activity.To = to;
                    activity.IsActive = false;
                }
                else
                {
                    // A window of 09:00–17:00 and an item of 08:00–10:00 give 09:00–10:00; timed
                    // items keep IsActive as the factory set it.
                    activity.From = from > item.Start ? from : item.Start;
                    activity.To = to < item.End ? to : item.End;
                }

                return activity;
            }).ToArray();
        }
    }
}
