/*
 * Carries a migration service's dependencies and two settings helpers. The constructor keeps the
 * injected target-side stores, resolves the target SQL database from the provider using the
 * connection string in the global settings, and builds a reader over the source database from the
 * configuration's path and password. Each helper reads one kind of data through that reader inside
 * a profiling scope. When there is something to copy, it stores the data under a
 * resource-looked-up key in a settings value passed by ref, so the caller builds up one settings
 * object across calls.
 */
using System.Linq;
using System.Threading;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DeviceInformation;
using Oblatix.CyveTor.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using Shared.Storage.AppSettings;
using Shared.Storage.Databases.Sql;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.Sqlite;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timesheets;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Target-side stores and the source reader are injected or built once here and used by the
    /// migration steps; the target database is opened by this class itself.
    /// </summary>
    private readonly TargetCoreDatabase targetCoreDatabase;

    private readonly IDeviceInfoReader deviceInfoReader;

    private readonly ISqlDatabase sqlDatabase;

    private readonly ITimelineService timelineService;

    private readonly IChangeLogEntityKeyIndexDatabase changeLogEntityKeyIndex;

    private readonly GlobalAppSettings globalAppSettings;

    private readonly ProgressReport progressReport;

    private readonly StatisticsDatabase statisticsDatabase;

    private readonly TimesheetDatabase timesheetDatabase;

    private readonly LastActiveTagDatabase lastActiveTagDatabase;

    private readonly RecentSearchesDatabase recentSearchesDatabase;

    private readonly QuickBooksSettingsDatabase quickBooksSettingsDatabase;

    private readonly SettingsDatabase settingsDatabase;

    private readonly TagSourceInstanceDatabase tagSourceInstanceDatabase;

    private readonly TagCombinationListDatabase tagCombinationListDatabase;

    private readonly SourceMigrationContext migrationContext;

    /// <summary>
    /// Built in the constructor rather than injected, and shared by both Apply helpers as their
    /// only data source.
    /// </summary>
    private readonly SourceDatabaseReader sourceDatabaseReader;

    private const double MaxProgressPercent = 95;

    /// <summary>
    /// The provider and the configuration are used only here and are not kept; every other
    /// parameter is stored unchanged in its matching field.
    /// </summary>
    public MigrationStartupService(MigrateConfiguration configuration, SqliteSqlDatabaseProvider databaseProvider, TargetCoreDatabase targetCore, IDeviceInfoReader deviceInfo, ITimelineService timelines, IChangeLogEntityKeyIndexDatabase entityKeyIndex, GlobalAppSettings globalSettings, ProgressReport progress, StatisticsDatabase statistics, TimesheetDatabase timesheets, LastActiveTagDatabase lastActiveTags, RecentSearchesDatabase recentSearches, QuickBooksSettingsDatabase quickBooksSettings, SettingsDatabase settings, TagSourceInstanceDatabase tagSources, TagCombinationListDatabase tagCombinations, SourceMigrationContext context)
    {
        targetCoreDatabase = targetCore;
        // The target database that the storage set-up made, named by the "ConnectionString"
        // setting.
        sqlDatabase = databaseProvider.GetDatabase(globalSettings.Get().Get<string>("ConnectionString"));
        deviceInfoReader = deviceInfo;
        timelineService = timelines;
        changeLogEntityKeyIndex = entityKeyIndex;
        globalAppSettings = globalSettings;
        progressReport = progress;
        statisticsDatabase = statistics;
        timesheetDatabase = timesheets;
        lastActiveTagDatabase = lastActiveTags;
        settingsDatabase = settings;
        recentSearchesDatabase = recentSearches;
        quickBooksSettingsDatabase = quickBooksSettings;
        tagSourceInstanceDatabase = tagSources;
        tagCombinationListDatabase = tagCombinations;
        migrationContext = context;
        // The reader opens the source database of the configuration, so it must be registered
        // before this service is resolved.
        sourceDatabaseReader = new SourceDatabaseReader(configuration.SourceDatabasePath, configuration.DatabasePassword);
    }

    /// <summary>
    /// Reads the tag shortcuts from the source database and, if there are any, stores them in the
    /// caller's settings; the settings key and the profiling label both come from resource lookups.
    /// </summary>
    private void ApplyTagShortcuts(ref Oblatix.CyveTor.Shared.DynamicSettings settings, CancellationToken cancellationToken)
    {
        // The using block closes the profiling scope once the read and any Set finish, including
        // when either of them throws.
        using (ProfileScope.Begin(ResourceLoader.LookupString(18709), null))
        {
            TagShortcut[] tagShortcuts = sourceDatabaseReader.ReadTagShortcuts(cancellationToken);
            // An empty array is skipped, so a source without shortcuts leaves the settings exactly
            // as they were passed in.
            if (tagShortcuts.Any())
            {
                // Set's return value is written back through ref, so the caller's variable carries
                // the new entry after this method returns.
                settings = settings.Set(ResourceLoader.LookupString(18690), tagShortcuts);
            }
        }
    }

    /// <summary>
    /// Follows the same pattern as ApplyTagShortcuts, but for pinned tags, with a different test
    /// before writing.
    /// </summary>
    private void ApplyPinnedTags(ref Oblatix.CyveTor.Shared.DynamicSettings settings, CancellationToken cancellationToken)
    {
        using (ProfileScope.Begin(ResourceLoader.LookupString(18815), null))
        {
            PinnedTag[] pinnedTags = sourceDatabaseReader.ReadPinnedTags(cancellationToken);
            // Only null is skipped here: an empty array still goes to Set, unlike the Any check in
            // the shortcut case above.
            if (pinnedTags != null)
            {
                // Assigned back through ref for the same reason as in ApplyTagShortcuts, so the
                // caller sees the pinned tags.
                settings = settings.Set(ResourceLoader.LookupString(18798), pinnedTags);
            }
        }
    }
}
