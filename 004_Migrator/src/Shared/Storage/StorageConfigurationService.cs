/*
 * Reads the storage settings at startup, opens a SQLite database from the configured connection
 * string and adds it to the already built Autofac container as its ISqlDatabase. Any storage type
 * other than "Sqlite" stops startup with NotSupportedException. StopAsync does nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.StartupServices;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Sqlite;

namespace Shared.Storage
{
    /// <summary>
    /// Opens the storage database that the settings "StorageType" and "ConnectionString" name and
    /// registers it as the ISqlDatabase of the container.
    /// </summary>
    public class StorageConfigurationService : IStartupService
    {
        private readonly GlobalAppSettings appSettings;
        private readonly ISqliteDatabaseProvider sqliteDatabaseProvider;
        private readonly IContainer container;

        public StorageConfigurationService(GlobalAppSettings appSettings, ISqliteDatabaseProvider sqliteDatabaseProvider, IContainer container)
        {
            this.appSettings = appSettings;
            this.sqliteDatabaseProvider = sqliteDatabaseProvider;
            this.container = container;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            var settings = appSettings.Get();
            var storageType = settings.Get<string>("StorageType");
            // The match ignores case, so "sqlite" also passes. A missing setting gives null, which
            // never equals "Sqlite", so it throws too, and its message then ends after the colon.
            if (!string.Equals(storageType, "Sqlite", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Storage type not supported: " + storageType);
            var database = sqliteDatabaseProvider.GetDatabase(settings.Get<string>("ConnectionString"));
            var builder = new ContainerBuilder();
            builder.RegisterInstance(database).As<ISqlDatabase>();
            // Update changes the existing container in place. Services that resolve ISqlDatabase
            // from it get this instance only after StartAsync has run.
            builder.Update(container);
            // Continue lets the following startup services run.
            return Task.FromResult(StartupServiceStartResult.Continue);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.FromResult(true);
    }
}
