using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Shared.Storage.AppSettings;
using Shared.Storage.Databases;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core
{
    public partial class TargetCoreDatabase
    {
        /// <summary>
        /// Writes the settings into the dynamic-settings document inside the caller's transaction.
        /// </summary>
        public Task SaveSettingsAsync(IDatabaseTransaction transaction, DynamicSettings settings, CancellationToken cancellationToken) =>
            SettingsDatabase.SaveAsync(documentDb, transaction, settings, cancellationToken);
    }
}
