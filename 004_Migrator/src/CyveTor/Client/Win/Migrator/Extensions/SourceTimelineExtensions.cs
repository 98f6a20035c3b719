/*
 * Reads a source timeline's type name, address and change-log schema. The schema is the first one
 * in ChangeLogSchemas.All that TimelineSchemaClosure.MatchesTimeline accepts for the timeline;
 * when none matches, the Application schema is used.
 */
using System.Linq;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace CyveTor.Client.Win.Migrator.Extensions
{
    public static class SourceTimelineExtensions
    {
        public static string GetSourceType(this SourceTimeline timeline) => timeline.SourceTypeName;

        public static string GetSourceAddress(this SourceTimeline timeline) => timeline.SourceAddress;

        /// <summary>
        /// Takes the name from the matched schema's Info, so a timeline of an unknown type gives
        /// the Application schema's name.
        /// </summary>
        public static string GetSchemaName(this SourceTimeline timeline) => timeline.GetSchema().Info.Name;

        /// <summary>
        /// The schema whose timeline type is the timeline's type name; Application when none is.
        /// </summary>
        internal static ChangeLogSchema GetSchema(this SourceTimeline timeline) =>
            ChangeLogSchemas.All.FirstOrDefault(new MigrationStartupService.TimelineSchemaClosure { timeline = timeline }.MatchesTimeline) ?? ChangeLogSchemas.Application;
    }
}
