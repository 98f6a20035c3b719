/*
 * Holds the state gathered while migrating: server and timeline ID mappings, plus an optional
 * primary source server ID.
 */
using System.Collections.Generic;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    public class MigrationInfo
    {
        public Dictionary<int, string> SourceServerIdToTargetServerIdMap { get; }

        public int? PrimarySourceServerId { get; private set; }

        public Dictionary<int, ViewTimeline> SourceTimelineIdToTargetTimelineMap { get; }

        /// <summary>
        /// Both maps start empty and have no setters, so callers fill these same instances in
        /// place.
        /// </summary>
        public MigrationInfo()
        {
            SourceTimelineIdToTargetTimelineMap = new Dictionary<int, ViewTimeline>();
            SourceServerIdToTargetServerIdMap = new Dictionary<int, string>();
        }

        /// <summary>
        /// Passing null leaves no primary server set.
        /// </summary>
        public void SetPrimaryServer(int? primarySourceServerId)
        {
            PrimarySourceServerId = primarySourceServerId;
        }
    }
}
