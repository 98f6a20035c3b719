/*
 * Copies data from a source database into the client's stores, then marks the run as complete.
 * Migrate runs five steps in a fixed order. Timesheets, statistics and last active tags are each
 * read through sourceDatabaseReader and written to their own target store. FinalizeMigration then
 * reports completion, and CommitMigration sets MigrationResult.Completed. Each step is awaited
 * before the next one starts, so an exception or cancellation stops the sequence there and leaves
 * Completed unset.
 */
using Autofac;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using Shared.Storage.Timesheets;
using System.Threading;
using System.Threading.Tasks;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Runs the migration steps in order.
    /// </summary>
    /// <param name="migrationInfo">The migration information.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    private async Task Migrate(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        // Timesheets go first. Because every step is awaited in turn, a failure here skips
        // statistics, tags, finalize and commit.
        await MigrateTimesheets(migrationInfo, cancellationToken).ConfigureAwait(false);

        await MigrateStatistics(cancellationToken).ConfigureAwait(false);

        await MigrateLastActiveTags(cancellationToken).ConfigureAwait(false);

        // Finalize and commit are reached only after all three data steps returned without
        // throwing, so reaching commit means every data step finished.
        await FinalizeMigration(migrationInfo, cancellationToken).ConfigureAwait(false);

        await CommitMigration(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Migrates the the statistics from migrator to client.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    private async Task MigrateStatistics(CancellationToken cancellationToken)
    {
        // Built with nameof, so the log category follows any rename of the class or method.
        const string CategoryName = nameof(MigrationStartupService) + "." + nameof(MigrateStatistics);

        // Disposing the activity at the end of the using block closes it even when a save throws
        // partway through the loop.
        using (this.LogActivity(CategoryName))
        {
            this.LogDebug(CategoryName, "Loading statistics groups from data source...");
            var statisticsGroups = sourceDatabaseReader.QueryStatisticsGroups(cancellationToken);

            foreach (var group in statisticsGroups)
            {
                // Groups are saved one at a time, and each save completes before the next group is
                // written.
                await statisticsDatabase.SaveAsync(group, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Migrates the specified timesheets.
    /// </summary>
    /// <param name="migrationInfo">The migration information.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    private async Task MigrateTimesheets(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        const string CategoryName = nameof(MigrationStartupService) + "." + nameof(MigrateTimesheets);

        using (this.LogActivity(CategoryName))
        {
            this.LogDebug(CategoryName, "Loading timesheets from data source...");
            // Only this query takes the migration information; the statistics and tag reads use
            // just the cancellation token.
            var timesheets = sourceDatabaseReader.QueryTimesheets(migrationInfo, cancellationToken);

            foreach (var timesheet in timesheets)
            {
                // Timesheets are migrated sequentially, in the order the reader yields them.
                await timesheetDatabase.MigrateTimesheetAsync(timesheet, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Migrate last active tags from migrator to client.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token that is used to orchestrate orderly shutdown of the migration tool.</param>
    private async Task MigrateLastActiveTags(CancellationToken cancellationToken)
    {
        const string CategoryName = nameof(MigrationStartupService) + "." + nameof(MigrateLastActiveTags);

        using (this.LogActivity(CategoryName))
        {
            this.LogDebug(CategoryName, "Loading last Active Tag from data source...");
            var lastActiveTag = sourceDatabaseReader.QueryLastActiveTag(cancellationToken);
            // A null result means there is nothing of that kind to migrate, so its target update
            // is skipped. The four lookups are independent, so any of them can be missing without
            // affecting the others.
            if (lastActiveTag != null)
            {
                await lastActiveTagDatabase.UpdateLastActiveTagControllerAsync(lastActiveTag, cancellationToken).ConfigureAwait(false);
            }

            // The stopwatch, timer and pomodoro values follow the same read-then-update-if-present
            // pattern, each with its own update method.
            var lastActiveStopwatchTag = sourceDatabaseReader.QueryLastActiveStopwatchTag(cancellationToken);
            if (lastActiveStopwatchTag != null)
            {
                await lastActiveTagDatabase.UpdateLastStopwatchTagAsync(lastActiveStopwatchTag, cancellationToken).ConfigureAwait(false);
            }

            var lastActiveTimerTag = sourceDatabaseReader.QueryLastActiveTimerDurations(cancellationToken);
            if (lastActiveTimerTag != null)
            {
                await lastActiveTagDatabase.UpdateLastTimerDurationsAsync(lastActiveTimerTag, cancellationToken).ConfigureAwait(false);
            }

            var lastActivePomodoroTag = sourceDatabaseReader.QueryLastActivePomodoroTag(cancellationToken);
            if (lastActivePomodoroTag != null)
            {
                await lastActiveTagDatabase.UpdateLastPomodoroTagAsync(lastActivePomodoroTag, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    private Task FinalizeMigration(MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        // Checking cancellation first keeps a cancelled run from being reported as completed.
        cancellationToken.ThrowIfCancellationRequested();
        progressReport.ReportCompleted();
        return Task.CompletedTask;
    }

    private Task CommitMigration(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Set only here, after every earlier step has succeeded and the token was still not
        // cancelled.
        MigrationResult.Completed = true;
        return Task.CompletedTask;
    }
}
