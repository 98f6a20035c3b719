/*
 * A timeline share row read from the source database: its token, the name and email it was shared
 * with, its access value and timeline, its item and local ids, and its times.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    public class SourceTimelineShare
    {
        public int Id { get; set; }
        public string Token { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public long Access { get; set; }
        public long TimelineId { get; set; }
        /// <summary>
        /// The three date fields may be null; the two tick counts below are plain longs and always
        /// hold a number.
        /// </summary>
        public DateTime? CreatedDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public DateTime? LastSeenDate { get; set; }
        public string ItemId { get; set; }
        public Guid LocalGuid { get; set; }
        public string ParentLocalGuid { get; set; }
        public long CreationUtcTimeTicks { get; set; }
        public long LastUpdateUtcTimeTicks { get; set; }
    }
}
