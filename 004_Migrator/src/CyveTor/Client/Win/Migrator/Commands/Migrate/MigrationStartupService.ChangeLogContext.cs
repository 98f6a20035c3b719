/*
 * Helpers for moving change logs into a target timeline. ActivityPredicates supplies small
 * functions for a batch pipeline: tagging a change array with its index, serializing it, measuring
 * the bytes and picking flags or activity changes. MigrationSettings holds the shared target,
 * owning service, transaction and token. MigrationContext collects changes and activity keys, then
 * hands its queue to the owner's SaveChangesAsync.
 */
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Extensions;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Serialization;
using Shared.Storage.Serialization.Dtos;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Timeline = Shared.Storage.Timelines.Timeline;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate;

internal partial class MigrationStartupService : IStartupService {
    internal sealed partial class ActivityPredicates {
        internal Pair<int, Change[]> PairChangesWithIndex(Change[] changes, int index) {
            return new Pair<int, Change[]>(index, changes);
        }

        /// <summary>
        /// Each change becomes a ChangeDto and the whole array is serialized at once, while the
        /// index and original changes travel with the bytes for later steps.
        /// </summary>
        internal Triple<int, Change[], byte[]> SerializeChanges(Pair<int, Change[]> batch) {
            return new Triple<int, Change[], byte[]>(
                batch.Index,
                batch.Changes,
                Serializer.Serialize(batch.Changes.Select<Change, ChangeDto>(ChangeDto.CreateFrom).ToArray()));
        }

        internal int GetSerializedSize(Triple<int, Change[], byte[]> batch) {
            return batch.Content.Length;
        }

        internal bool IsActivityChange(Change change) {
            return change.EntityType == EntityTypes.Activity;
        }

        internal IEnumerable<int> GetGroupIds(SourceGroupList groupList) {
            return groupList.GroupIds;
        }

        /// <summary>
        /// Returns 0 when the type name equals the looked-up resource string and 4 for any other
        /// name.
        /// </summary>
        internal int GetTimelineFlag(SourceTimeline timeline) {
            return timeline.TypeName == ResourceLoader.LookupString(18609) ? 0 : 4;
        }

        /// <summary>
        /// Uses the same 0-or-4 split, based on whether the schema is the application change log
        /// schema.
        /// </summary>
        internal int GetChangeLogFlag(SourceTimeline timeline) {
            return timeline.GetSchemaName() == ChangeLogSchemas.Application.Info.Name ? 0 : 4;
        }
    }

    internal sealed class MigrationSettings {
        public Timeline TargetTimeline;

        public MigrationStartupService Owner;

        public IDatabaseTransaction Transaction;

        public CancellationToken Cancellation;
    }

    /// <summary>
    /// None of these fields is initialized here, so ChangeQueue, EntityKeys, SqlLog, Context and
    /// ProgressCallback must be assigned before either method runs.
    /// </summary>
    internal sealed class MigrationContext {
        public ConcurrentQueue<Change> ChangeQueue;

        public List<EntityKeyItem> EntityKeys;

        public int ProcessedCount;

        public SqlChangeLog SqlLog;

        public int ChangeCount;

        public Action<long> ProgressCallback;

        public MigrationSettings Context;

        public Func<Task> FlushAction;

        /// <summary>
        /// Every change is queued, but only activity changes also get an entity key tied to the
        /// target timeline's id.
        /// </summary>
        internal void QueueChange(Change change) {
            ChangeQueue.Enqueue(change);
            if (change.EntityType == EntityTypes.Activity) {
                EntityKeys.Add(new EntityKeyItem(change, Context.TargetTimeline.Id));
            }
        }

        internal async Task ProcessChangesAsync() {
            using IDisposable _ = ProfileScope.Begin("MergeHistoryOptimized", null);
            var saveResult =
                await Context.Owner.SaveChangesAsync(
                        Context.Transaction,
                        ChangeQueue,
                        ProcessedCount,
                        SqlLog.TableName,
                        SqlLog.ChangeLog.Id,
                        false,
                        Context.Cancellation)
                    .ConfigureAwait(false);

            // The callback gets the count from before this save. For example, after 30 changes a
            // save of 10 reports 30 now and 40 on the next call. Item1 becomes the offset for the
            // next save.
            ProgressCallback(ChangeCount);
            ChangeCount += saveResult.Item2;
            ProcessedCount = saveResult.Item1;
        }
    }
}
