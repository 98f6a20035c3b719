/*
 * Copies recent searches, QuickBooks settings, dynamic settings and tags from the source database
 * into the new stores. Each step opens a profiling scope, writes a trace message, reads through
 * sourceDatabaseReader and saves to the matching database. Tag combination lists are read only
 * after all tag source instances are saved, because the reader is given the resulting map from old
 * to new tag ids.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using Shared.Storage.QuickBooksSettings;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate;

internal partial class MigrationStartupService
{
    private async Task MigrateRecentSearchesAsync(MigrationInfo migration, CancellationToken cancellationToken)
    {
        using (ProfileScope.BeginScope(ResourceLoader.LookupString(18965), null))
        {
            TraceWriter.Write(TraceMessage.Format(ResourceLoader.LookupString(18944)));
            RecentSearches recentSearches = sourceDatabaseReader.ReadRecentSearches(migration, cancellationToken);
            // A null result means there is nothing to copy, so the save is skipped and no empty
            // record is written.
            if (recentSearches != null)
            {
                await recentSearchesDatabase.SaveAsync(recentSearches, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    private async Task MigrateQuickBooksSettingsAsync(CancellationToken cancellationToken)
    {
        using (ProfileScope.BeginScope(ResourceLoader.LookupString(19045), null))
        {
            TraceWriter.Write(TraceMessage.Format(ResourceLoader.LookupString(19036)));
            QuickBooksSettings quickBooksSettings = sourceDatabaseReader.ReadQuickBooksSettings(cancellationToken);
            // As with recent searches, a null read skips the save entirely.
            if (quickBooksSettings != null)
            {
                await quickBooksSettingsDatabase.SaveAsync(quickBooksSettings, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    private async Task MigrateDynamicSettingsAsync(MigrationInfo migration, CancellationToken cancellationToken)
    {
        using (ProfileScope.BeginScope(ResourceLoader.LookupString(19133), null))
        {
            TraceWriter.Write(TraceMessage.Format(ResourceLoader.LookupString(19118)));
            // Starts from a new DynamicSettings rather than reading an existing one. Each helper
            // below gets it by ref, so it can change or replace the instance, and the result is
            // saved once at the end.
            DynamicSettings dynamicSettings = new DynamicSettings();
            SyncServerSettings(migration, ref dynamicSettings, cancellationToken);
            ApplyAutoRevertLastStopwatchTagSetting(ref dynamicSettings, cancellationToken);
            ApplyPinnedTags(ref dynamicSettings, cancellationToken);
            ApplyTagShortcuts(ref dynamicSettings, cancellationToken);
            await settingsDatabase.SaveAsync(dynamicSettings, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task MigrateTagsAsync(MigrationInfo migration, CancellationToken cancellationToken)
    {
        using (ProfileScope.BeginScope(ResourceLoader.LookupString(19096), null))
        {
            TraceWriter.Write(TraceMessage.Format(ResourceLoader.LookupString(19083)));
            var tagSourceTuples = sourceDatabaseReader.ReadTagSourceInstances(migration, cancellationToken);
            // Maps each source tag id to the Id given on save. Dictionary.Add throws if the same
            // old id appears twice.
            var tagIds = new Dictionary<int, int>();
            foreach (var tagSourceTuple in tagSourceTuples)
            {
                int oldId = tagSourceTuple.Item1;
                // Instances are saved one at a time in read order. For example, source id 7 saved
                // as new id 42 yields tagIds[7] = 42.
                TagSourceInstanceDocument savedInstance = await tagSourceInstanceDatabase.SaveAsync(tagSourceTuple.Item2, cancellationToken).ConfigureAwait(false);
                tagIds.Add(oldId, savedInstance.Id);
            }

            // Runs after the loop, so the map passed in holds every saved instance.
            TagCombinationListDto[] combinationLists = sourceDatabaseReader.ReadTagCombinationLists(tagIds, cancellationToken);
            foreach (var combinationList in combinationLists)
            {
                await tagCombinationListDatabase.SaveAsync(combinationList, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
