/*
 * Immutable record of one source activity, filled in only by the constructor.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceActivity
    {
        public int ActivityId { get; }
        public string DisplayName { get; }
        public int? GroupId { get; }
        public int? GroupListId { get; }
        public DateTimeOffset StartTime { get; }
        public DateTimeOffset EndTime { get; }
        public string TextData { get; }

        /// <summary>
        /// Stores the arguments unchecked, so null strings, missing group ids or an EndTime before
        /// StartTime pass through as given.
        /// </summary>
        public SourceActivity(int activityId, string displayName, int? groupId, int? groupListId, DateTimeOffset startTime, DateTimeOffset endTime, string textData)
        {
            ActivityId = activityId;
            DisplayName = displayName;
            GroupId = groupId;
            GroupListId = groupListId;
            StartTime = startTime;
            EndTime = endTime;
            TextData = textData;
        }
    }
}
