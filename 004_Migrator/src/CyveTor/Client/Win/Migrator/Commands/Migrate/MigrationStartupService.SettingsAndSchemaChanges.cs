using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Logs.Extensions;
using Oblatix.CyveTor.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Server;
using CyveTor.Client.Win.Migrator.Main.Config;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate;

internal partial class MigrationStartupService : IStartupService
{
	void ApplyLastSourceId(ref DynamicSettings settings, CancellationToken cancellationToken)
	{
		const int DefaultValue = 0;
		using (this.Log(nameof(ApplyLastSourceId)))
		{
			var dbValue = this.sourceDatabaseReader.GetSerializedSettingsValue<int?>("core.autoRevertLastStopwatchTagSetting", cancellationToken);
			var hasValueInDatabase = dbValue != null;
			if (!hasValueInDatabase)
				return;
			// A stored 0 is treated like a missing value, so the setting is only written when the
			// old database held something other than 0.
			if (dbValue == DefaultValue)
				return;

			// Set returns the settings to keep, and the result goes back through ref so the caller
			// sees the change.
			settings = settings.Set("Tags.AutoRevertLastStopwatchTagSetting", dbValue.Value);
		}
	}
	void SyncServerSettings(MigrationInfo migration, ref DynamicSettings settings, CancellationToken cancellationToken)
	{
		using (this.Log(nameof(SyncServerSettings)))
		{
			var serializedSettings = ServerSettingsMigrator.MigrateSettings(this.sourceDatabaseReader, this.migrationContext, migration, cancellationToken);
			var autoSelectFirstAvailableActiveTagSetting = serializedSettings.Item1;
			var clientSettings = serializedSettings.Item2;
			var clientSettingsHasValue = clientSettings.Any();
			// With no client settings, validation and both writes are skipped and settings stay as
			// they were.
			if (!clientSettingsHasValue)
				return;

			migration.SetPrimaryServer(autoSelectFirstAvailableActiveTagSetting);
			// A non-empty list must contain the device-name entry; First throws otherwise.
			var deviceNameClientSetting = clientSettings.First(cs => cs.Key == ClientSettingsConfig.DeviceNameClientSettingName);
			settings = settings.Set(ClientSettingsConfig.DeviceNameClientSettingName, deviceNameClientSetting);
			// Except also collapses duplicate entries, so the rest is stored as a distinct set.
			var excludedClientSettings = clientSettings.Except(new[] { deviceNameClientSetting, }).ToArray();
			settings = settings.Set(ClientSettingsConfig.ClientSettingName, excludedClientSettings);
		}
	}
	Change[] ReadSchemaChanges(string databasePath, ChangeLogSchema schema, Dictionary<int, int> existingActiveTagIdsInNewDevice, Dictionary<int, int> groupIdMapping, Dictionary<int, string> tagPathsByTagId, Dictionary<string, int> existingTagIdsByTagPath, CancellationToken cancellationToken)
	{
		using (this.Log(nameof(ReadSchemaChanges)))
		{
			// Document folders are checked first; a path with both folder types yields only
			// document changes.
			if (databasePath.ContainsFoldersOfType(ChangeLogSchemas.Document))
				return HandleDocumentFolderPeeks();
			if (databasePath.ContainsFoldersOfType(ChangeLogSchemas.ComputerUsage))
				return HandleComputerUsageFolderPeeks();
			return new Change[] { };
		}

		Change[] HandleDocumentFolderPeeks()
		{
			var requiredFolderKeys = new[]
				{
					DocumentFolderKeys.WebSites,
					DocumentFolderKeys.Files,
				};
			var foldersById = this.sourceDatabaseReader
				.GetFolders(requiredFolderKeys, cancellationToken)
				.ToDictionary(_ => _.FolderId);
			var folderKeysNotFoundInSourceDatabase = requiredFolderKeys
				.Where(requiredFolderKey => foldersById.Values.All(folder => folder.Key != requiredFolderKey))
				.Select(DocumentFolderKeys.GetDisplayKeyFromKeyHash)
				.ToArray();
			// Fails before any change is read, listing the missing folders by display key.
			if (folderKeysNotFoundInSourceDatabase.Any())
				throw new CyveTor.Shared.Exceptions.AppException("Migration can't proceed since these document folder groups can't be found in source database: [" + string.Join(", ", folderKeysNotFoundInSourceDatabase) + "].");
			var migratedChanges = new List<Change>();
			RandomSequence lastSeenEventId = null;
			int numberOfItemsProcessedSoFar = 0;
			// Folders are visited in the order of requiredFolderKeys, not dictionary order. The
			// last event id and the item count carry on from one folder to the next.
			foreach (var folder in requiredFolderKeys.Select(key => foldersById.Values.First(sourceFolder => sourceFolder.Key == key)))
				TryAddFolderChange(databasePath, folder.FolderId, existingActiveTagIdsInNewDevice, foldersById, migratedChanges, ref lastSeenEventId, ref numberOfItemsProcessedSoFar);
			return migratedChanges.ToArray();
		}
		Change[] HandleComputerUsageFolderPeeks()
		{
			var requiredGroups = new[]
					{
						ComputerUsageKeys.Active,
						ComputerUsageKeys.Away,
						ComputerUsageKeys.SessionLocked,
						ComputerUsageKeys.PowerOff,
					};
			var groupsById = this.sourceDatabaseReader
				.GetGroups(requiredGroups, cancellationToken)
				.ToDictionary(_ => _.GroupId);
			var groupKeysNotFoundInSourceDatabase = requiredGroups
					.Where(requiredGroup => groupsById.Values.All(group => group.Key != requiredGroup))
					.Select(ComputerUsageKeys.GetDisplayKeyFromKeyHash)
					.ToArray();
			if (groupKeysNotFoundInSourceDatabase.Any())
				throw new CyveTor.Shared.Exceptions.AppException("Migration failed. Could there be missing statuses? [" + string.Join(", ", groupKeysNotFoundInSourceDatabase) + "].");
			// Only folder groups that already have an entry in existingActiveTagIdsInNewDevice are
			// looked up.
			var folderGroupIds = groupsById.Values
				.Where(group => group.FolderId != null)
				.Select(group => group.FolderId.Value)
				.Distinct()
				.Where(groupId => existingActiveTagIdsInNewDevice.ContainsKey(groupId))
				.ToArray();
			var foldersByGroupId = new Dictionary<int, SourceFolder>();
			// Without matching groups the reader is not called. ToDictionary throws if two folders
			// share a group id.
			if (folderGroupIds.Any())
				foldersByGroupId.AddRange(this.sourceDatabaseReader.GetFolders(folderGroupIds, cancellationToken).ToDictionary(_ => _.FolderId));
			var migratedChanges = new List<Change>();
			RandomSequence lastSeenEventId = null;
			int numberOfItemsProcessedSoFar = 0;
			foreach (var requiredGroup in requiredGroups.Select(key => groupsById.Values.First(group => group.Key == key)))
				TryAddGroupChange(databasePath, schema, requiredGroup.GroupId, existingActiveTagIdsInNewDevice, groupIdMapping, tagPathsByTagId, groupsById, foldersByGroupId, migratedChanges, existingTagIdsByTagPath, ref lastSeenEventId, ref numberOfItemsProcessedSoFar);
			return migratedChanges.ToArray();
		}
	}
	Change[] ReadDocumentFolderChanges(string databasePath, int activeFolderIdInNewDevice, Dictionary<int, int> existingTagIdsInNewDevice, RandomSequence lastSeenEventId, int numberOfItemsProcessedSoFar, CancellationToken cancellationToken)
	{
		using (this.Log(nameof(ReadDocumentFolderChanges)))
		{
			var sourceFolders = this.sourceDatabaseReader.GetFolders(activeFolderIdInNewDevice, cancellationToken).ToArray();
			var folderGroupIds = sourceFolders
				.Select(_ => _.FolderId)
				.Distinct()
				.Where(groupId => existingTagIdsInNewDevice.ContainsKey(groupId))
				.ToArray();
			// Returns an empty result when no folder group maps to the new device.
			if (!folderGroupIds.Any())
				return new Change[] { };

			var migratedChanges = new List<Change>();
			// Every folder is tried, but the lookup passed along holds only folders in mapped
			// groups.
			foreach (var groupFolder in sourceFolders)
				TryAddFolderChange(databasePath, groupFolder.FolderId, existingTagIdsInNewDevice, sourceFolders.Where(folder => folderGroupIds.Contains(folder.FolderId)).ToDictionary(_ => _.FolderId), migratedChanges, ref lastSeenEventId, ref numberOfItemsProcessedSoFar);
			return migratedChanges.ToArray();
		}
	}
}
