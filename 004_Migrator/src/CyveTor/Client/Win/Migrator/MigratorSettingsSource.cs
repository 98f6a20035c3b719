/*
 * Holds settings in memory and can be updated asynchronously; UpdateAsync applies the new settings
 * synchronously and returns an already completed task.
 */
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;

namespace CyveTor.Client.Win.Migrator
{
	public class MigratorSettingsSource : MemorySettingsSource, IDynamicSettingsSourceUpdater
	{
		public MigratorSettingsSource(DynamicSettings settings) : base(settings)
		{
		}

		public Task UpdateAsync(DynamicSettings settings, System.Threading.CancellationToken cancellationToken)
		{
			this.Update(settings);
			return Task.FromResult<bool>(true);
		}
	}
}
