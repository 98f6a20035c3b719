/*
 * Writes migrated data into the target store through two channels: a document database for change
 * logs, environment documents and view timelines, and raw SQL on the caller's transaction for
 * content rows, change rows and named sequence values. Every method takes an IDatabaseTransaction
 * from the caller, so all writes in one migration step commit or roll back together. Content rows
 * and change rows for one change log are linked by contentId. The change row records the sequence
 * number at which that content appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins;
using CyveTor.Client.Win.Migrator.Extensions;
using Shared.Storage;
using Shared.Storage.DocumentDb;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Databases.Sql.Timelines.Dto;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    public partial class TargetCoreDatabase
    {
        /// <summary>
        /// Document store used for change logs, environment documents and view timelines.
        /// </summary>
        private readonly SqlDocumentDatabase documentDb;
        /// <summary>
        /// Used only to resolve the per-change-log content table.
        /// </summary>
        private readonly ISqlTimelineDatabaseProvider timelineProvider;

        public async Task<SqlChangeLog> GetChangeLogAsync(IDatabaseTransaction transaction, string changeLogKey, CancellationToken cancellationToken)
        {
            using (ProfileBlock("GetChangeLogAsync"))
            {
                var items = await documentDb.GetAsync<ChangeLogDto>(
                    transaction,
                    DocumentQuery.All.WithIds(changeLogKey),
                    cancellationToken).ConfigureAwait(false);
                // SingleOrDefault throws if more than one document has this id. If none matches,
                // the default value is what gets passed to ToSqlChangeLog.
                return items.SingleOrDefault().ToSqlChangeLog();
            }
        }

        public async Task<SqlChangeLog> UpdateChangeLogAsync(IDatabaseTransaction transaction, SqlChangeLog changeLog, CancellationToken cancellationToken)
        {
            using (ProfileBlock("UpdateChangeLogAsync"))
            {
                // The result is converted from the DTO that UpdateAsync returns, not from the
                // changeLog argument, so callers get the stored form back.
                return (await documentDb.UpdateAsync(transaction, changeLog.ToDto(), cancellationToken).ConfigureAwait(false)).ToSqlChangeLog();
            }
        }

        public Task CreateEnvironmentDocumentAsync(IDatabaseTransaction transaction, string environmentId, CancellationToken cancellationToken)
        {
            using (ProfileBlock("CreateEnvironmentDocumentAsync"))
            {
                return documentDb.CreateAsync(transaction, new EnvironmentDocument { Id = environmentId }, cancellationToken);
            }
        }

        public Task<ViewTimeline> CreateViewTimelineAsync(
            IDatabaseTransaction transaction, SourceTimeline sourceTimeline, string timelineKey, MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            string viewTimelineKey;
            string sourceAddress;
            string schemaName;
            Dictionary<string, object> properties;
            // When the plugin helper declines this timeline, nothing is written and the returned
            // task yields null. Callers must handle a null ViewTimeline.
            if (!TimelinePluginsHelper.MigrateTargetValues(sourceTimeline, timelineKey, migrationInfo, out viewTimelineKey, out sourceAddress, out schemaName, out properties))
            {
                return Task.FromResult((ViewTimeline)null);
            }

            using (ProfileBlock("CreateViewTimelineAsync"))
            {
                // Display name, order and update interval are copied from the source as-is. Key,
                // address, schema and properties come from the plugin helper's outputs.
                ViewTimeline viewTimeline = new ViewTimeline()
                {
                    TimelineKey = viewTimelineKey,
                    DisplayName = sourceTimeline.DisplayName,
                    SchemaName = schemaName,
                    DisplayOrder = sourceTimeline.DisplayOrder,
                    SourceType = sourceTimeline.GetSourceType(),
                    SourceAddress = sourceAddress,
                    UpdateInterval = sourceTimeline.UpdateInterval,
                    Properties = properties
                };
                return documentDb.CreateAsync(transaction, viewTimeline, cancellationToken);
            }
        }

        public Task CreateContentRowAsync(IDatabaseTransaction transaction, string changeLogKey, int contentId, byte[] content, CancellationToken cancellationToken)
        {
            using (ProfileBlock("CreateContentRowAsync"))
            {
                // Each change log key maps to its own content table.
                var table = timelineProvider.GetContentDbTable(changeLogKey);

                // Inserts one row of (contentId, content). A matching change row referencing the
                // same contentId is written separately by CreateChangeRowAsync.
                return transaction.InsertAsync(table, new[]
                {
                    new DbRow(contentId, content)
                }, cancellationToken);
            }
        }

        /// <summary>
        /// The change table name is concatenated into the SQL text rather than bound as a
        /// parameter, so changeLogKey must already be a valid table suffix. The sequence and
        /// content id are parameterised.
        /// </summary>
        public Task CreateChangeRowAsync(IDatabaseTransaction transaction, string changeLogKey, int lastSequence, int contentId, CancellationToken cancellationToken)
        {
            using (ProfileBlock("CreateChangeRowAsync"))
            {
                string sql = string.Concat(
                    "INSERT INTO ",
                    ChangeLogTables.GetChangeTableName(changeLogKey),
                    " (Sequence,ContentId) VALUES(@Sequence,@ContentId)");

                // The parameter names must match the @Sequence and @ContentId placeholders in the
                // SQL text above.
                return transaction.ExecuteNonQueryAsync(sql, new[]
                {
                    DbQueryParameter.Create("Sequence", lastSequence),
                    DbQueryParameter.Create("ContentId", contentId)
                },
                cancellationToken);
            }
        }

        /// <summary>
        /// Acts as an upsert by trying an UPDATE first and inserting only when no row was affected.
        /// For example, if "X" is absent, the update returns 0 and a row ("X", value) is inserted.
        /// If "X" exists, the update returns 1 and no insert runs.
        /// </summary>
        public async Task SetSequenceAsync(IDatabaseTransaction transaction, string name, int value, CancellationToken cancellationToken)
        {
            if (await transaction.ExecuteNonQueryAsync(
                "UPDATE Sequence SET ValueInt=@ValueInt WHERE Name=@Name",
                new[]
                {
                    DbQueryParameter.Create("Name", name),
                    DbQueryParameter.Create("ValueInt", value)
                },
                cancellationToken).ConfigureAwait(false) == 0)
            {
                // Reached only when no row named name existed, so this insert creates the sequence
                // with its initial value.
                await transaction.ExecuteNonQueryAsync(
                    "INSERT INTO Sequence (Name,ValueInt) VALUES(@Name,@ValueInt)",
                    new[]
                    {
                        DbQueryParameter.Create("Name", name),
                        DbQueryParameter.Create("ValueInt", value)
                    },
                    cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
