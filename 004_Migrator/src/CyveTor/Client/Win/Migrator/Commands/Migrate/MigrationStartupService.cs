/*
 * Copies data from a source database into the client's storage during startup. StartAsync runs a
 * fixed series of awaited steps. All but the settings step and the QuickBooks step share one
 * MigrationInfo instance, so later steps can see what earlier ones recorded. RunAsync copies the
 * source settings first. The nested helper classes and ActivityPredicates supply the keys, filters
 * and selectors that the sorting and matching code uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Server;
using Shared.Storage.Databases;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    internal partial class MigrationStartupService : IStartupService
    {
        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            // One MigrationInfo is created for each start and passed to most later steps. It lives
            // only as long as this call.
            var migrationInfo = new MigrationInfo();
            // The steps are awaited one after another. If a step throws, the exception leaves
            // StartAsync and no later step runs.
            await RunAsync(cancellationToken).ConfigureAwait(false);
            await MigrateDynamicSettingsAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
            await MigrateTagsAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
            await LoadTimelinesAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
            await MigrateRecentSearchesAsync(migrationInfo, cancellationToken).ConfigureAwait(false);
            await MigrateQuickBooksSettingsAsync(cancellationToken).ConfigureAwait(false);
            await Migrate(migrationInfo, cancellationToken).ConfigureAwait(false);

            // The caller always gets the default result value, whatever the steps did.
            return default(StartupServiceStartResult);
        }

        /// <summary>
        /// No cleanup is done. The already completed Task&lt;bool&gt; is returned as a plain Task,
        /// so stopping finishes at once.
        /// </summary>
        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }

        private async Task RunAsync(CancellationToken cancellationToken)
        {
            using (Log.ProfileBlock(ResourceLoader.LookupString(18444), null))
            {
                // A null result means there is nothing to copy. The method then logs this and
                // returns before touching the app settings or the database.
                var sourceDatabaseSettings = sourceDatabaseReader.GetDatabaseSettings(cancellationToken);
                if (sourceDatabaseSettings == null)
                {
                    Log.Info(ResourceLoader.LookupString(18557));
                    return;
                }

                // The user name is kept only when it is non-empty and one of two things holds:
                // IsShared is explicitly false, or IsShared is unset and the name equals the
                // current Windows identity name exactly, using ordinal comparison. For example,
                // IsShared true never saves the name, even when it matches.
                if (!string.IsNullOrEmpty(sourceDatabaseSettings.UserName)
                    && (sourceDatabaseSettings.IsShared == false
                        || (!sourceDatabaseSettings.IsShared.HasValue
                            && string.Equals(sourceDatabaseSettings.UserName, WindowsIdentity.GetCurrent().Name))))
                {
                    // The updater is disposed after SaveAsync. Set alone does not persist the
                    // value here.
                    using (var settingsUpdater = await globalAppSettings.UpdateAsync(cancellationToken).ConfigureAwait(false))
                    {
                        settingsUpdater.Set(ResourceLoader.LookupString(18502), sourceDatabaseSettings.UserName);
                        await settingsUpdater.SaveAsync(cancellationToken).ConfigureAwait(false);
                    }
                }

                // The dynamic settings are written inside a transaction, even when the user-name
                // step was skipped.
                using (var transaction = await sqlDatabase.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
                {
                    await targetCoreDatabase.SaveSettingsAsync(transaction, sourceDatabaseSettings.DynamicSettings, cancellationToken).ConfigureAwait(false);
                    // Commit is reached only if SaveSettingsAsync finishes without throwing.
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Sorts timelines by a start key and breaks ties with an end key. The sort is deferred and
        /// stable, so timelines equal on both keys keep their input order.
        /// </summary>
        private static IEnumerable<SourceTimeline> OrderTimelines(IEnumerable<SourceTimeline> sourceTimelines)
        {
            return sourceTimelines
                .OrderBy(ActivityPredicates.Instance.GetTimelineStartKey).ThenBy(ActivityPredicates.Instance.GetTimelineEndKey);
        }

        /// <summary>
        /// Holds the service and a cancellation token so that CountActivities can be passed where a
        /// Func&lt;SourceTimeline, int&gt; is expected. Both fields must be set before the method
        /// is called.
        /// </summary>
        internal sealed class TimelineOrderClosure
        {
            public MigrationStartupService owner;
            public CancellationToken cancellationToken;

            internal int CountActivities(SourceTimeline timeline)
            {
                // Counts the source activities for the timeline's id, using the owner's source
                // reader and the stored token.
                return owner.sourceDatabaseReader.CountActivities(timeline.TimelineId, cancellationToken);
            }
        }

        /// <summary>
        /// Holds one timeline so that MatchesTimeline can serve as a predicate over schemas.
        /// </summary>
        internal sealed class TimelineSchemaClosure
        {
            public SourceTimeline timeline;

            internal bool MatchesTimeline(ChangeLogSchema schema)
            {
                // This resolves to the static object.Equals. Two null type names count as a match,
                // one null does not, and two strings are compared by value with case-sensitive
                // ordinal comparison.
                return Equals(schema.TimelineType.TypeName, timeline.TypeName);
            }
        }

        [Serializable]
        internal sealed partial class ActivityPredicates
        {
            /// <summary>
            /// These delegate fields are typed to match the instance methods below. As static
            /// fields, each holds null until it is assigned.
            /// </summary>
            public static Func<SourceTimeline, SourceTimeline> TimelineIdentity;
            public static Func<Tuple<SourceTimeline, Timeline, ViewTimeline>, ViewTimeline> ViewTimelineSelector;
            public static Func<Tuple<SourceTimeline, Timeline, ViewTimeline>, int> ViewTimelineOrder;
            public static Func<Change, int> ChangeOrderKeyA;
            public static Func<Change, int> ChangeOrderKeyB;
            public static Func<Change, int> ChangeOrderKeyC;
            public static Func<SettingsServerDto, bool> SettingsServerFilter;
            public static Func<SourceFolder, int> FolderOrderKeyA;
            public static Func<SourceGroup, int> GroupOrderKeyA;
            public static Func<SourceGroup, bool> GroupFilter;
            public static Func<SourceGroup, int> GroupOrderKeyB;
            public static Func<SourceFolder, int> FolderOrderKeyB;
            public static Func<SourceFolder, int> FolderOrderKeyC;
            public static Func<SourceFolder, int> FolderOrderKeyD;
            public static Func<Change[], int, Pair<int, Change[]>> ChangeBatchSelector;
            public static Func<Pair<int, Change[]>, Triple<int, Change[], byte[]>> ChangeBatchPairer;
            public static Func<Triple<int, Change[], byte[]>, int> ChangeBatchCountSelector;
            public static Func<Change, bool> ChangeFilter;
            public static Func<SourceActivity, bool> ActivityFilterA;
            public static Func<SourceActivity, int> ActivityOrderKeyA;
            public static Func<SourceActivity, bool> ActivityFilterB;
            public static Func<SourceActivity, int> ActivityOrderKeyB;
            public static Func<SourceGroupList, IEnumerable<int>> GroupListSelector;
            public static Func<SourceGroup, bool> GroupFilterB;
            public static Func<SourceGroup, int> GroupOrderKeyC;
            public static Func<SourceTimeline, int> TimelineStartKey;
            public static Func<SourceTimeline, int> TimelineEndKey;

            /// <summary>
            /// This single shared instance lets the instance methods be used as delegates without
            /// creating a new object for each use.
            /// </summary>
            public static readonly ActivityPredicates Instance = new ActivityPredicates();

            internal SourceTimeline SelectTimeline(SourceTimeline timeline)
            {
                return timeline;
            }

            /// <summary>
            /// Picks the view timeline, the third element, from a source/timeline/view triple.
            /// </summary>
            internal ViewTimeline SelectViewTimeline(Tuple<SourceTimeline, Timeline, ViewTimeline> item)
            {
                return item.Item3;
            }

            internal int ViewTimelineSortKey(Tuple<SourceTimeline, Timeline, ViewTimeline> item)
            {
                // Throws if the tuple's view timeline is null.
                return item.Item3.DisplayOrder;
            }

            internal int ChangeSortKey(Change change)
            {
                // All three change keys return Id, so any of them sorts changes in ascending id
                // order.
                return change.Id;
            }

            internal int ChangeSortKeyAlt(Change change)
            {
                return change.Id;
            }

            internal int ChangeSortKeyLast(Change change)
            {
                return change.Id;
            }

            internal bool IsSettingsEmpty(SettingsServerDto settings)
            {
                // A setting counts as empty only when its Value is null. An empty string still
                // counts as set.
                return settings.Value == null;
            }

            internal int FolderSortKey(SourceFolder folder)
            {
                // The folder keys here and below each return FolderId, so sorting with any of them
                // gives ascending folder id order.
                return folder.FolderId;
            }

            internal int GroupSortKey(SourceGroup group)
            {
                // Orders groups by their own id, not by the id of their folder.
                return group.GroupId;
            }

            /// <summary>
            /// This returns true when the group is in a folder, so groups passing this filter are the
            /// folder's groups.
            /// </summary>
            internal bool HasFolder(SourceGroup group)
            {
                return group.FolderId.HasValue;
            }

            /// <summary>
            /// FolderId.Value throws for a group without a folder; use this key only on groups that
            /// already passed the folder check.
            /// </summary>
            internal int FolderIdSortKey(SourceGroup group)
            {
                // Groups in the same folder get equal keys. Used with a stable sort, they keep
                // their previous relative order.
                return group.FolderId.Value;
            }

            internal int FolderSortKeyAlt(SourceFolder folder)
            {
                // Has the same result as FolderSortKey.
                return folder.FolderId;
            }

            internal int FolderSortKeyLast(SourceFolder folder)
            {
                // Has the same result as FolderSortKey.
                return folder.FolderId;
            }

            internal int FolderSortKeyFinal(SourceFolder folder)
            {
                // Has the same result as FolderSortKey.
                return folder.FolderId;
            }
        }
    }
}
