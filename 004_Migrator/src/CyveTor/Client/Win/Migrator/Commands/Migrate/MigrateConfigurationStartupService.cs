/*
 * Prepares and finishes moving the .sdf source database into a new SQLite database. StartAsync
 * resolves the source, backup and target paths from app settings, verifies the source, and
 * registers a MigrateConfiguration in the existing container. It then copies the source to a temp
 * backup and saves a SQLite connection string pointing at a temp file. StopAsync reads the path
 * fields StartAsync filled, so StartAsync must have run first; it finalizes only when
 * MigrationResult reports completion.
 */
using Autofac;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Infrastructure;
using CyveTor.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Shared.Storage.Sqlite;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    public class MigrateConfigurationStartupService : IStartupService
    {
        private const string OriginalDatabaseName = "CyveTor.sdf";
        private const string FinalDatabaseName = "CyveTorCore.db";
        private readonly GlobalAppSettings _appSettings;
        private readonly ISqliteConnectionStringFactory _sqliteConnectionStringFactory;
        private readonly IContainer _container;
        private readonly ProgressReport _progressReport;
        private readonly TempFileHandler _tempFileHandler;
        private string? _backupFilePath;
        private string? _finalDatabasePath;
        private string? _finalDatabaseTempFilePath;
        private string? _sourceDatabasePassword;
        private string? _sourceDatabasePath;

        public MigrateConfigurationStartupService(GlobalAppSettings appSettings, ISqliteConnectionStringFactory sqliteConnectionStringFactory, IContainer container, ProgressReport progressReport, TempFileHandler tempFileHandler)
        {
            _appSettings = appSettings;
            _sqliteConnectionStringFactory = sqliteConnectionStringFactory;
            _container = container;
            _progressReport = progressReport;
            _tempFileHandler = tempFileHandler;
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            var appSettings = _appSettings.Get();
            // A configured CyveTorSourceDbPath replaces the default file name; Path.Combine keeps
            // a relative value under DatabaseDirectory, while an absolute value replaces it.
            var sourceDatabaseName = appSettings["CyveTorSourceDbPath"]?.ToString() ?? OriginalDatabaseName;
            _sourceDatabasePath = Path.Combine(appSettings.DatabaseDirectory, sourceDatabaseName);
            // The backup and the temp target both live in TempDirectory, named by the temp file
            // handler with a .tmp suffix.
            _backupFilePath = Path.Combine(appSettings.TempDirectory, GetTempFileName(sourceDatabaseName));
            _finalDatabasePath = Path.Combine(appSettings.DatabaseDirectory, FinalDatabaseName);
            _finalDatabaseTempFilePath = Path.Combine(appSettings.TempDirectory, GetTempFileName(FinalDatabaseName));
            // Null when the setting is absent; it is passed on as is.
            _sourceDatabasePassword = appSettings["CyveTorSourceDbPassword"]?.ToString();
            // A missing source stops startup before anything is copied or written to settings.
            if (!File.Exists(_sourceDatabasePath))
            {
                MigratorConsoleWriter.Write(new ConsoleEntry.Error("Could not access source database " + _sourceDatabasePath + ". Please check your source database path."));
                return StartupServiceStartResult.Stop;
            }
            var configuration = new MigrateConfiguration(_sourceDatabasePath!, _sourceDatabasePassword!);
            // Runs before the configuration is registered or any file is copied.
            VerifySourceDatabase(configuration, cancellationToken);
            {
                // Updates the already built container so later services can resolve the
                // configuration.
                var builder = new ContainerBuilder();
                builder.RegisterInstance(configuration);
                builder.Update(_container);
            }
            MigratorConsoleWriter.Write(new ConsoleEntry.Info("Creating backup of provided source database"));
            // System shutdown is held off while the backup copy runs.
            using (new ShutdownPreventer("Database migration"))
            {
                var backupProgressReport = _progressReport.GetReporter(new FileInfo(_sourceDatabasePath).Length, 2);
                // The copy target's directory may not exist on a first run.
                if (!Directory.Exists(appSettings.TempDirectory))
                    Directory.CreateDirectory(appSettings.TempDirectory);
                await FileHelper.CopyAsync(_sourceDatabasePath!, _backupFilePath!, true, backupProgressReport, cancellationToken).ConfigureAwait(false);
            }
            // Cancellation is checked again after the copy, before app settings are changed.
            cancellationToken.ThrowIfCancellationRequested();
            // Clears a leftover temp database from an earlier run, so the new database is not
            // built on it.
            if (File.Exists(_finalDatabaseTempFilePath))
                File.Delete(_finalDatabaseTempFilePath!);
            // Points at the temp file, not the final path; the database is moved into place only
            // in StopAsync.
            var finalConnectionString = _sqliteConnectionStringFactory.Create(_finalDatabaseTempFilePath!, "", true);
            using (var updater = await _appSettings.UpdateAsync(CancellationToken.None).ConfigureAwait(false))
            {
                updater.Set("StorageType", "Sqlite");
                updater.Set("ConnectionString", finalConnectionString);
                await updater.SaveAsync(cancellationToken).ConfigureAwait(false);
            }
            return StartupServiceStartResult.Continue;
        }

        private void VerifySourceDatabase(MigrateConfiguration configuration, CancellationToken cancellationToken)
        {
            SqlCeHelper.Verify(SqlCeHelper.GetConnectionString(configuration.SourceDatabasePath, configuration.DatabasePassword), cancellationToken);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            // An incomplete migration leaves the temp database and backup where they are and the
            // source untouched.
            if (MigrationResult.Completed)
            {
                var appSettings = _appSettings.Get();
                MigratorConsoleWriter.Write(new ConsoleEntry.Info("Moving new CyveTor database into place"));
                // File.Move throws if a file already exists at the final database path.
                File.Move(_finalDatabaseTempFilePath!, _finalDatabasePath!);
                // The source is deleted only when it was found by the default name, never when a
                // path was configured explicitly.
                if (string.IsNullOrEmpty((string)appSettings["CyveTorSourceDbPath"]))
                {
                    MigratorConsoleWriter.Write(new ConsoleEntry.Info("Removing source database"));
                    File.Delete(_sourceDatabasePath!);
                }
                MigratorConsoleWriter.Write(new ConsoleEntry.Info("Database migration completed"));
            }
            // Disposed whether or not the migration completed.
            _progressReport.Dispose();
            return Task.FromResult(true);
        }

        /// <summary>
        /// For example, "CyveTorCore.db" becomes the handler's path for that name plus ".tmp".
        /// </summary>
        private string GetTempFileName(string fileName) => _tempFileHandler.GetFilePath(fileName) + ".tmp";
    }
}
