/*
 * Migrates one source timeline's change history into the target database's change log, inside the
 * given transaction. Schema changes are read first, then document folder changes, then activities
 * in batches. Each group's changes go onto a queue on a shared MigrationContext, while the running
 * first and last sequence and maximum change id carry forward into the next read. Each batch's
 * queued changes are processed on a background task that overlaps reading the next batch, with at
 * most one such task pending. After a final save, the change log's sequence range and maximum
 * change id are updated, and the log is returned with the collected entity keys.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.StartupServices;
using Shared.Storage;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Extensions;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
	internal partial class MigrationStartupService : IStartupService
	{
		private async Task<Tuple<ChangeLog, EntityKeyItem[]>> MigrateChangeLogAsync(Timeline timeline, IDatabaseTransaction transaction, int processedCount, int totalCount, SourceTimeline source, Dictionary<int, int> activityIdMap, CancellationToken cancellationToken)
		{
			var settings = new MigrationSettings();
			settings.Owner = this;
			settings.TargetTimeline = timeline;
			settings.Cancellation = cancellationToken;
			settings.Transaction = transaction;

			using (ProfileScope.Begin(ResourceLoader.LookupString(19325), null))
			{
				var context = new MigrationContext();
				context.Context = settings;
				MigrationLog.Info(ResourceLoader.LookupString(19284), timeline.Key.Value.ToString());
				// Returns null before the target log is read or progress is reported.
				if (processedCount == 0)
					return null;

				// Multiplication happens before the integer division, so with processedCount 50
				// and totalCount 200 the reporter gets a quarter of the scale, rounded down;
				// totalCount must be nonzero here.
				context.ProgressCallback = progressReport.GetReporter(processedCount, ConstantHelper.GetScale(3) * processedCount / totalCount);

				// The loaded log supplies the table name and change log id used by the final save,
				// the update and the closing statement.
				context.SqlLog = await targetCoreDatabase.GetChangeLogAsync(transaction, timeline.Id, cancellationToken).ConfigureAwait(false);
				var folderIdMap = new Dictionary<int, int>();
				var groupIdMap = new Dictionary<int, int>();
				var groupListIdMap = new Dictionary<int, int>();
				var nameMap = new Dictionary<int, string>();
				context.ChangeQueue = new ConcurrentQueue<Change>();
				// Group keys match case-insensitively, while group list keys use the default
				// case-sensitive comparer.
				var groupIdsByKey = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
				var groupListIdsByKey = new Dictionary<string, int>();
				context.ProcessedCount = 0;
				context.ChangeCount = 0;
				context.EntityKeys = new List<EntityKeyItem>();
				Action<Change> changeHandler = context.QueueChange;

				var schema = source.GetSchema();
				// Reading schema changes fills the folder, group and name maps that the folder and
				// activity reads depend on, so this step must come first.
				var schemaChanges = ReadSchemaChanges(source.Key, schema, folderIdMap, groupIdMap, nameMap, groupIdsByKey, cancellationToken);

				var firstChange = schemaChanges.FirstOrDefault();
				RandomSequence firstSequence = firstChange == null ? null : firstChange.Sequence;
				var lastChange = schemaChanges.LastOrDefault();
				RandomSequence lastSequence = lastChange == null ? null : lastChange.Sequence;
				// With no schema changes the maximum starts at zero.
				var maxChangeId = schemaChanges.Any() ? schemaChanges.Max(ActivityPredicates.Instance.ChangeSortKey) : 0;
				EnumerableHelper.Each(schemaChanges, changeHandler);

				// Folder changes continue from the schema changes' last sequence and maximum
				// change id.
				var folderChanges = ReadDocumentFolderChanges(source.Key, source.TimelineId, folderIdMap, lastSequence, maxChangeId, cancellationToken);
				if (firstSequence == null)
				{
					var firstFolderChange = folderChanges.FirstOrDefault();
					firstSequence = firstFolderChange == null ? null : firstFolderChange.Sequence;
				}
				var lastFolderChange = folderChanges.LastOrDefault();
				// Keeps the timeline's last sequence when there are no folder changes.
				lastSequence = (lastFolderChange == null ? null : lastFolderChange.Sequence) ?? lastSequence;
				// The maximum is replaced by the folder maximum only when folders exist, so it is never
				// reset to zero.
				maxChangeId = folderChanges.Any() ? folderChanges.Max(ActivityPredicates.Instance.ChangeSortKeyAlt) : maxChangeId;
				EnumerableHelper.Each(folderChanges, changeHandler);

				var writeScope = ProfileScope.Begin(ResourceLoader.LookupString(19293), null);
				Task pendingSave = null;
				try
				{
					// The write scope opened after each background save is closed when the next
					// batch arrives, so it times the gap between batches.
					foreach (var batch in EnumerableHelper.Batch(sourceDatabaseReader.GetActivities(source.TimelineId, cancellationToken), ConstantHelper.GetValue(17)))
					{
						writeScope.Dispose();
						writeScope = null;

						using (ProfileScope.Begin(ResourceLoader.LookupString(19279), null))
						{
							var activityChanges = CollectChanges(source.Key, schema, batch.ToArray(), folderIdMap, groupIdMap, groupListIdMap, nameMap, groupIdsByKey, groupListIdsByKey, activityIdMap, lastSequence, maxChangeId, cancellationToken);
							// Keeps the first sequence found among schema or folder changes; it
							// falls back to the first activity change only when neither produced
							// one.
							firstSequence = firstSequence ?? activityChanges.First().Sequence;
							// These values are overwritten on every batch and passed to the next
							// CollectChanges call, so numbering continues across batches.
							lastSequence = activityChanges.Last().Sequence;
							maxChangeId = activityChanges.Max(ActivityPredicates.Instance.ChangeSortKeyLast);
							EnumerableHelper.Each(activityChanges, changeHandler);
						}

						using (ProfileScope.Begin(ResourceLoader.LookupString(19377), null))
						{
							// Waiting here keeps at most one ProcessChangesAsync running over the
							// shared queue.
							if (pendingSave != null)
								await pendingSave.ConfigureAwait(false);
						}

						// Processing of this batch runs in the background while the next batch is
						// read.
						pendingSave = Task.Run(new Func<Task>(context.ProcessChangesAsync), cancellationToken);
						writeScope = ProfileScope.Begin(ResourceLoader.LookupString(19293), null);
					}
				}
				finally
				{
					// After the loop ends normally this closes the last write scope; it is null
					// only if the loop fails between disposing the scope and reopening it.
					writeScope?.Dispose();
				}

				using (ProfileScope.Begin(ResourceLoader.LookupString(19377), null))
				{
					if (pendingSave != null)
						await pendingSave.ConfigureAwait(false);
				}

				using (ProfileScope.Begin(ResourceLoader.LookupString(19208), null))
				{
					// The final save flushes whatever is still queued, and the count it returns
					// replaces ProcessedCount.
					var saveResult = await SaveChangesAsync(transaction, context.ChangeQueue, context.ProcessedCount, context.SqlLog.TableName, context.SqlLog.ChangeLog.Id, true, cancellationToken).ConfigureAwait(false);
					context.ProcessedCount = saveResult.Item1;
				}

				context.ProgressCallback(processedCount);

				// If neither schema, folder nor activity changes produced a sequence, the stored
				// log is left unchanged.
				if (firstSequence != null)
				{
					var updatedChangeLog = new SqlChangeLog(context.SqlLog.ChangeLog.WithSequences(firstSequence, lastSequence, null).WithMaxChangeId(maxChangeId), context.SqlLog.TableName);
					context.SqlLog = await targetCoreDatabase.UpdateChangeLogAsync(transaction, updatedChangeLog, cancellationToken).ConfigureAwait(false);
				}

				// The statement is built from the change log id and runs only when at least one
				// change was saved.
				if (context.ProcessedCount > 0)
					await targetCoreDatabase.ExecuteAsync(transaction, string.Concat(ResourceLoader.LookupString(19374), context.SqlLog.ChangeLog.Id, ResourceLoader.LookupString(19356)), context.ProcessedCount, cancellationToken).ConfigureAwait(false);

				return Tuple.Create(context.SqlLog.ChangeLog, context.EntityKeys.ToArray());
			}
		}
	}
}
