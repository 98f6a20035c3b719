using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Extensions;
using System;
using System.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ServerTimeline
{
    /// <summary>
    /// Converts an address of the form "id@key" into "targetServerId@key". It returns false when the
    /// address is malformed, the id is unknown, or the key already exists on the target.
    /// </summary>
    public static class ServerTimelineHelper
    {
        public static bool MigrateTargetValues(SourceTimeline sourceTimeline, out string timelineKey, out string sourceAddress, MigrationInfo migrationInfo)
        {
            sourceAddress = sourceTimeline.GetSourceAddress();
            // An address such as "12@abc" splits into "12" and "abc". Zero or more than one '@' is
            // rejected.
            var addressParts = sourceAddress.Split('@');
            timelineKey = null;
            if (addressParts.Length != 2)
                return false;

            int sourceServerId;
            if (!int.TryParse(addressParts[0], out sourceServerId))
                return false;

            string targetServerId;
            if (!migrationInfo.SourceServerIdToTargetServerIdMap.TryGetValue(sourceServerId, out targetServerId))
                return false;

            var serverTimelineKey = addressParts[1];
            // Set before the duplicate check, so the key is still output when false is returned.
            timelineKey = serverTimelineKey;
            if (migrationInfo.SourceTimelineIdToTargetTimelineMap.Values.Any(t => t.TimelineKey == serverTimelineKey))
                return false;

            // For example, "12@abc" with server id 12 mapped to "PC1" becomes "PC1@abc".
            sourceAddress = string.Concat(targetServerId, "@", timelineKey);

            return true;
        }
    }
}
