/*
 * Chooses the per-plugin conversion for a migrated timeline by its source type. Every out value is
 * first filled with the source's own key, schema name and address. The matching plugin helper then
 * overwrites some of them and may build properties, and that helper's return value becomes the
 * result. Unknown source types keep those defaults, get no properties and count as success.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Extensions;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ServerTimeline;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.Moves;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.GoogleCalendar;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.OutlookCalendar;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeConversationHistoryCalls;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeCalendar;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.SkypeCalls;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.AutoTagTimeline;
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins
{
    public static class TimelinePluginsHelper
    {
        /// <summary>
        /// Returns false only through the server timeline branch; every other shown helper always
        /// returns true.
        /// </summary>
        public static bool MigrateTargetValues(SourceTimeline sourceTimeline, string timelineKey, MigrationInfo migrationInfo,
            out string viewTimelineKey, out string sourceAddress, out string schemaName, out Dictionary<string, object> properties)
        {
            var sourceType = sourceTimeline.GetSourceType();
            viewTimelineKey = timelineKey;
            schemaName = sourceTimeline.GetSchemaName();
            sourceAddress = sourceTimeline.GetSourceAddress();
            // Properties stay null unless a helper that builds them is chosen, so callers must
            // allow null.
            properties = null;
            switch (sourceType)
            {
                // Rewrites the address's server id to the mapped target id and makes the part
                // after '@' the view key. It fails on a malformed address, an unmapped id or a key
                // already used on the target; on the first two failures the view key comes back
                // null.
                case "SymeDor.ActiveTag.Plugins.ServerTimeline":
                    return ServerTimelineHelper.MigrateTargetValues(
                        sourceTimeline,
                        out viewTimelineKey,
                        out sourceAddress,
                        migrationInfo);
                // The source address string is the text the plugin helpers parse; here the view
                // key is also replaced by the calendar id.
                case "CyveTor.Plugins.GoogleCalendar":
                    return GoogleCalendarHelper.MigrateTargetValues(
                        sourceTimeline.GetSourceAddress(),
                        out viewTimelineKey,
                        out properties);
                case "CyveTor.Plugins.Moves":
                    return MovesHelper.MigrateTargetValues(
                        sourceTimeline.GetSourceAddress(),
                        out properties);
                case "CyveTor.Plugins.OutlookCalendar":
                    return OutlookCalendarHelper.MigrateTargetValues(
                        sourceTimeline.GetSourceAddress(),
                        out properties);
                case "CyveTor.Plugins.ExchangeConversationHistoryCalls":
                    return ExchangeConversationHistoryCallsHelper.MigrateTargetValues(
                        sourceTimeline.GetSourceAddress(),
                        out properties);
                case "CyveTor.Plugins.ExchangeCalendar":
                    return ExchangeCalendarHelper.MigrateTargetValues(
                        sourceTimeline.GetSourceAddress(),
                        out properties);
                // Only the schema name changes; key, address and properties keep their defaults,
                // so properties stays null.
                case "CyveTor.Plugins.SkypeCalls":
                    return SkypeCallsHelper.MigrateTargetValues(
                        out schemaName);
                case "CyveTor.Plugins.AutoTagTimeline":
                    return AutoTagTimelineHelper.MigrateTargetValues(
                        sourceTimeline.GetSourceAddress(),
                        out properties);
                default:
                    break;
            }
            return true;
        }
    }
}
