/*
 * Reads pending rows (State 0) from the ItemDocument table of the source timelines database and
 * turns them into migration objects, with one method per scope: timeline history, timeline shares
 * and FreshBooks daily time entries. Each method opens its own connection through
 * MigratorCommon.SourceTimelinesConnection and yields objects lazily as rows are read. The
 * connection therefore stays open until the caller finishes or disposes the enumeration.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server;
using CyveTor.Client.Win.Migrator.Infrastructure;
using Newtonsoft.Json;
using Shared.Storage;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceServerDocument> ReadPendingHistoryDocuments(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Because this is an iterator method, this check runs on the first MoveNext rather
            // than when the method is called, and later rows are not checked here.
            cancellationToken.ThrowIfCancellationRequested();

            using (var timelinesConnection = MigratorCommon.SourceTimelinesConnection.Open(cancellationToken))
            {
                foreach (var row in timelinesConnection.Query(@"
                    SELECT [Document], [ItemId]
                    FROM [dbo].[ItemDocument] 
                    WHERE [State] = 0 AND [ScopeId] = 4 -- TimelineHistory
                "))
                {
                    var sourceServerDocument = JsonConvert.DeserializeObject<SourceServerDocument>(
                        row[0].ToStringOrThrow(),
                        JsonSettings.Common
                    );

                    // ItemId is assigned after deserialization, so the column value replaces
                    // whatever the JSON held for it.
                    sourceServerDocument.ItemId = row[1].ToStringOrThrow();

                    yield return sourceServerDocument;
                }
            }
        }

        public IEnumerable<SourceTimelineShare> ReadPendingTimelineShare(CancellationToken cancellationToken = default(CancellationToken))
        {
            // The scope is spliced into the query text as a fixed constant, not passed as a
            // parameter.
            const string scopeId = "9";

            cancellationToken.ThrowIfCancellationRequested();
            
            using (var timelinesConnection = MigratorCommon.SourceTimelinesConnection.Open(cancellationToken))
            {
                foreach (var row in timelinesConnection.Query(@"
                    SELECT [Document], [ItemId], [LocalGuid], [ParentLocalGuid], [CreationUtcTimeTicks], [LastUpdateUtcTimeTicks]
                    FROM [dbo].[ItemDocument] 
                    WHERE [State] = 0 AND [ScopeId] = " + scopeId + @" -- TimelineShare
                "))
                {
                    // The share is built from columns alone. ParentLocalGuid uses ToStringOrNull,
                    // so it may be absent. The other values go through the OrThrow conversions.
                    yield return new SourceTimelineShare
                    {
                        ItemId = row[1].ToStringOrThrow(),
                        LocalGuid = row[2].ToGuidOrThrow(),
                        ParentLocalGuid = row[3].ToStringOrNull(),
                        CreationUtcTimeTicks = row[4].ToLongOrThrow(),
                        LastUpdateUtcTimeTicks = row[5].ToLongOrThrow(),
                    };
                }
            }
        }

        public IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument> ReadPendingFreshBooksDailyTimeEntryPerProjectDocuments(CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();

            using (var timelinesConnection = MigratorCommon.SourceTimelinesConnection.Open(cancellationToken))
            {
                foreach (var row in timelinesConnection.Query(@"
                    SELECT [Document], [LastUpdateUtcTimeTicks]
                    FROM [dbo].[ItemDocument] 
                    WHERE [State] = 0 AND [ScopeId] = 8 -- PluginsFreshBooksDailyTimeEntry
                "))
                {
                    // The LastUpdateUtcTimeTicks column is applied after the JSON is deserialized,
                    // so the stored column value takes precedence over any value in the document.
                    yield return JsonConvert
                        .DeserializeObject<SourceFreshBooksDailyTimeEntryPerProjectDocument>(
                            row[0].ToStringOrThrow(), JsonSettings.Common
                        )
                        .Update(s =>
                        {
                            s.LastUpdateUtcTimeTicks = row[1].ToLongOrThrow();
                        });
                }
            }
        }
    }
}
