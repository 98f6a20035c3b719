/*
 * Carries legacy settings and changelog schema changes from the source database into the new
 * client. The two settings steps take a DynamicSettings by ref and replace it with the copy
 * returned by Set, so callers see the result only through that reference. ReadSchemaChanges picks
 * a local reader by schema kind. Document schemas rebuild changes for the web sites and files
 * folders, computer usage schemas rebuild them for four status groups, and any other schema yields
 * an empty array. Every reader threads a random sequence and a running change id through
 * TryAddFolderChange or TryAddGroupChange.
 */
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
	/// <summary>
	/// Leaves settings untouched when the source has no stored value or stores the default 0. A
	/// stored 3, for example, ends up as "Tags.AutoRevertLastStopwatchTagSetting" = 3.
	/// </summary>
	void ApplyAutoRevertLastStopwatchTagSetting(ref DynamicSettings settings, CancellationToken cancellationToken)
	{
		const int DefaultValue = 0;
		using (this.Log(nameof(ApplyAutoRevertLastStopwatchTagSetting)))
		{
			var dbValue = this.sourceDatabaseReader.GetSerializedSettingsValue<int?>("core.autoRevertLastStopwatchTagSetting", cancellationToken);
			var hasValueInDatabase = dbValue != null;
			if (!hasValueInDatabase)
				return;
			if (dbValue == DefaultValue)
				return;

			settings = settings.Set("Tags.AutoRevertLastStopwatchTagSetting", dbValue.Value);
		}
	}
	/// <summary>
	/// The migrator returns a pair: the primary server id and the client settings. With no client
	/// settings, neither the migration's primary server nor settings is changed.
	/// </summary>
	void SyncServerSettings(MigrationInfo migration, ref DynamicSettings settings, CancellationToken cancellationToken)
	{
		using (this.Log(nameof(SyncServerSettings)))
		{
			var serverSettings = ServerSettingsMigrator.MigrateSettings(this.sourceDatabaseReader, this.migrationContext, migration, cancellationToken);
			var primaryServerId = serverSettings.Item1;
			var clientSettings = serverSettings.Item2;
			var clientSettingsHasValue = clientSettings.Any();
			if (!clientSettingsHasValue)
				return;

			migration.SetPrimaryServer(primaryServerId);
			// First throws when a non-empty list has no device name entry. That entry is stored
			// under its own key, and the remaining entries go under ClientSettingName.
			var deviceNameClientSetting = clientSettings.First(cs => cs.Key == ClientSettingsConfig.DeviceNameClientSettingName);
			settings = settings.Set(ClientSettingsConfig.DeviceNameClientSettingName, deviceNameClientSetting);
			// Except also drops duplicate entries among the remaining settings, since it yields
			// distinct elements.
			var excludedClientSettings = clientSettings.Except(new[] { deviceNameClientSetting, }).ToArray();
			settings = settings.Set(ClientSettingsConfig.ClientSettingName, excludedClientSettings);
		}
	}
	Change[] ReadSchemaChanges(string schemaName, ChangeLogSchema schema, Dictionary<int, int> sourceActivityFolderIds, Dictionary<int, int> sourceActivityGroupIds, Dictionary<int, string> entityNames, Dictionary<string, int> groupValues, CancellationToken cancellationToken)
	{
		using (this.Log(nameof(ReadSchemaChanges)))
		{
			// The document check runs first, so a name that matches both kinds is read as a
			// document schema.
			if (schemaName.ContainsFoldersOfType(ChangeLogSchemas.Document))
				return ReadDocumentChanges();
			if (schemaName.ContainsFoldersOfType(ChangeLogSchemas.ComputerUsage))
				return ReadComputerUsageChanges();
			return new Change[] { };
		}

		Change[] ReadDocumentChanges()
		{
			var requiredFolderKeys = new[]
				{
					DocumentFolderKeys.WebSites,
					DocumentFolderKeys.Files,
				};
			// ToDictionary throws if two returned folders share a FolderId.
			var foldersById = this.sourceDatabaseReader
				.GetFolders(requiredFolderKeys, cancellationToken)
				.ToDictionary(_ => _.FolderId);
			// Each required key with no folder of that key becomes a display key. If any are
			// missing, migration aborts with all of them listed.
			var folderKeysNotFoundInSourceDatabase = requiredFolderKeys
				.Where(requiredFolderKey => foldersById.Values.All(folder => folder.Key != requiredFolderKey))
				.Select(DocumentFolderKeys.GetDisplayKeyFromKeyHash)
				.ToArray();
			if (folderKeysNotFoundInSourceDatabase.Any())
				throw new CyveTor.Shared.Exceptions.AppException("Migration can't proceed since these document folder groups can't be found in source database: [" + string.Join(", ", folderKeysNotFoundInSourceDatabase) + "].");
			var migratedChanges = new List<Change>();
			// randomSequence starts as null and changeId as 0. Both are passed by ref, so whatever
			// one call leaves in them is what the next call receives.
			RandomSequence randomSequence = null;
			int changeId = 0;
			// Folders are visited in the order of requiredFolderKeys, not dictionary order. The
			// random sequence and the change id carry on from one folder to the next.
			foreach (var folder in requiredFolderKeys.Select(key => foldersById.Values.First(sourceFolder => sourceFolder.Key == key)))
				TryAddFolderChange(schemaName, folder.FolderId, sourceActivityFolderIds, foldersById, migratedChanges, ref randomSequence, ref changeId);
			return migratedChanges.ToArray();
		}
		Change[] ReadComputerUsageChanges()
		{
			var requiredGroups = new[]
					{
						ComputerUsageKeys.Active,
						ComputerUsageKeys.Away,
						ComputerUsageKeys.SessionLocked,
						ComputerUsageKeys.PowerOff,
					};
			// ToDictionary throws if two returned groups share a GroupId.
			var groupsById = this.sourceDatabaseReader
				.GetGroups(requiredGroups, cancellationToken)
				.ToDictionary(_ => _.GroupId);
			var groupKeysNotFoundInSourceDatabase = requiredGroups
					.Where(requiredGroup => groupsById.Values.All(group => group.Key != requiredGroup))
					.Select(ComputerUsageKeys.GetDisplayKeyFromKeyHash)
					.ToArray();
			if (groupKeysNotFoundInSourceDatabase.Any())
				throw new CyveTor.Shared.Exceptions.AppException("Migration failed. Could there be missing statuses? [" + string.Join(", ", groupKeysNotFoundInSourceDatabase) + "].");
			// Only folder groups that already have an entry in sourceActivityFolderIds are
			// looked up.
			var folderIds = groupsById.Values
				.Where(group => group.FolderId != null)
				.Select(group => group.FolderId.Value)
				.Distinct()
				.Where(folderId => sourceActivityFolderIds.ContainsKey(folderId))
				.ToArray();
			var foldersById = new Dictionary<int, SourceFolder>();
			// Without matching groups the reader is not called. ToDictionary throws if two folders
			// share a folder id.
			if (folderIds.Any())
				foldersById.AddRange(this.sourceDatabaseReader.GetFolders(folderIds, cancellationToken).ToDictionary(_ => _.FolderId));
			var migratedChanges = new List<Change>();
			RandomSequence randomSequence = null;
			int changeId = 0;
			// Groups are visited in requiredGroups order. First cannot fail here, because a
			// missing key has already thrown above.
			foreach (var requiredGroup in requiredGroups.Select(key => groupsById.Values.First(group => group.Key == key)))
				TryAddGroupChange(schemaName, schema, requiredGroup.GroupId, sourceActivityFolderIds, sourceActivityGroupIds, entityNames, groupsById, foldersById, migratedChanges, groupValues, ref randomSequence, ref changeId);
			return migratedChanges.ToArray();
		}
	}
	/// <summary>
	/// randomSequence and changeId are plain parameters here, so any reassignment inside stays
	/// local and does not reach the caller.
	/// </summary>
	Change[] ReadDocumentFolderChanges(string schemaName, int timelineId, Dictionary<int, int> sourceActivityFolderIds, RandomSequence randomSequence, int changeId, CancellationToken cancellationToken)
	{
		using (this.Log(nameof(ReadDocumentFolderChanges)))
		{
			var sourceFolders = this.sourceDatabaseReader.GetFolders(timelineId, cancellationToken).ToArray();
			// Only folders that already have an entry in sourceActivityFolderIds count. If there
			// are none, no changes are produced.
			var folderIds = sourceFolders
				.Select(_ => _.FolderId)
				.Distinct()
				.Where(folderId => sourceActivityFolderIds.ContainsKey(folderId))
				.ToArray();
			if (!folderIds.Any())
				return new Change[] { };

			var migratedChanges = new List<Change>();
			// Every source folder is passed, but the lookup dictionary holds only folders whose
			// ids are in folderIds. That dictionary is rebuilt on each iteration and throws on
			// duplicate folder ids.
			foreach (var sourceFolder in sourceFolders)
				TryAddFolderChange(schemaName, sourceFolder.FolderId, sourceActivityFolderIds, sourceFolders.Where(folder => folderIds.Contains(folder.FolderId)).ToDictionary(_ => _.FolderId), migratedChanges, ref randomSequence, ref changeId);
			return migratedChanges.ToArray();
		}
	}
}
