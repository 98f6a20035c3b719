/*
 * Turns a batch of source activities into change-log entries, writing each group and group list
 * change ahead of the activity that refers to it. CollectChanges first bulk-loads the group lists,
 * groups and folders that are not yet mapped. It then walks the activities and calls
 * TryAddActivityGroups and the group helpers to create any missing parent changes. The
 * dictionaries passed in are shared state. The source*Ids maps hold source ID to new entity ID.
 * The loaded sourceGroupLists and sourceFolders maps shrink as entries are written, so those are
 * written once. Every change advances the random sequence and takes the next change ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using Newtonsoft.Json;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate;

internal partial class MigrationStartupService : IStartupService
{
	private Change[] CollectChanges(string schemaName, ChangeLogSchema schema, SourceActivity[] sourceActivities,
		Dictionary<int, int> sourceActivityFolderIds, Dictionary<int, int> sourceActivityGroupIds, Dictionary<int, int> sourceActivityGroupListIds,
		Dictionary<int, string> entityNames, Dictionary<string, int> groupValues, Dictionary<string, int> groupListValues,
		Dictionary<int, int> sourceActivityIds, RandomSequence randomSequence, int changeId, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();

		// Only group lists that no earlier batch has mapped are fetched, and duplicates are
		// dropped so each ID is requested once.
		var sourceGroupListIds = sourceActivities.Where(p => p.GroupListId != null).Select(p => p.GroupListId.Value).Distinct()
			.Where(p => !sourceActivityGroupListIds.ContainsKey(p)).ToArray();
		var sourceGroupLists = new Dictionary<int, SourceGroupList>();
		if (sourceGroupListIds.Any())
		{
			this.sourceDatabaseReader.GetGroupLists(sourceGroupListIds, cancellationToken).Each(p => sourceGroupLists[p.GroupListId] = p);
			var notFoundActivityGroupListIds = sourceGroupListIds.Where(p => !sourceGroupLists.ContainsKey(p)).ToArray();
			// An ID the reader did not return aborts the whole batch instead of leaving activities
			// that point at nothing.
			if (notFoundActivityGroupListIds.Any())
			{
				throw new Exception("Next activity IDs of GroupList not found: " + string.Join(", ", notFoundActivityGroupListIds));
			}
		}

		cancellationToken.ThrowIfCancellationRequested();

		// Groups are gathered from the activities and from members of the group lists just loaded.
		// Group lists that are already mapped add none here.
		var sourceGroupIds = sourceActivities.Where(p => p.GroupId != null).Select(p => p.GroupId.Value)
			.Concat(sourceGroupLists.Values.SelectMany(p => p.GroupIds)).Distinct()
			.Where(p => !sourceActivityGroupIds.ContainsKey(p)).ToArray();
		var sourceGroups = new Dictionary<int, SourceGroup>();
		if (sourceGroupIds.Any())
		{
			this.sourceDatabaseReader.GetGroups(sourceGroupIds, cancellationToken).Each(p => sourceGroups[p.GroupId] = p);
			var notFoundActivityGroupIds = sourceGroupIds.Where(p => !sourceGroups.ContainsKey(p)).ToArray();
			if (notFoundActivityGroupIds.Any())
			{
				throw new Exception("Next activity IDs of Group not found: " + string.Join(", ", notFoundActivityGroupIds));
			}
		}

		cancellationToken.ThrowIfCancellationRequested();

		// Folders are found only through the groups just loaded, so a group that is already mapped
		// adds no folder lookup.
		var sourceFolderIds = sourceGroups.Values.Where(p => p.FolderId != null).Select(p => p.FolderId.Value).Distinct()
			.Where(p => !sourceActivityFolderIds.ContainsKey(p)).ToArray();
		var sourceFolders = new Dictionary<int, SourceFolder>();
		if (sourceFolderIds.Any())
		{
			this.sourceDatabaseReader.GetFolders(sourceFolderIds, cancellationToken).Each(p => sourceFolders[p.FolderId] = p);
			var notFoundFolderIds = sourceFolderIds.Where(p => !sourceFolders.ContainsKey(p)).ToArray();
			if (notFoundFolderIds.Any())
			{
				throw new Exception("Next activity IDs of Folder not found: " + string.Join(", ", notFoundFolderIds));
			}
		}

		var changes = new List<Change>();
		foreach (var sourceActivity in sourceActivities)
		{
			// An activity whose group cannot be resolved is skipped, though changes already added
			// for other activities stay.
			if (sourceActivity.GroupId != null &&
				!TryAddGroupChange(schemaName, schema, sourceActivity.GroupId.Value, sourceActivityFolderIds, sourceActivityGroupIds,
					entityNames, sourceGroups, sourceFolders, changes, groupValues, ref randomSequence, ref changeId))
			{
				continue;
			}

			// If a member group or the group list itself cannot be resolved, the activity is
			// dropped, but group changes added before the failure remain in the list.
			if (sourceActivity.GroupListId != null &&
				!this.TryAddActivityGroups(schemaName, schema, sourceActivity.GroupListId.Value, sourceActivityFolderIds, sourceActivityGroupIds,
					sourceActivityGroupListIds, entityNames, sourceGroupLists, sourceGroups, sourceFolders, changes, groupValues, groupListValues,
					ref randomSequence, ref changeId))
			{
				continue;
			}

			var entityValues = GetActivityEntityValues(schemaName, sourceActivity, entityNames, sourceActivityGroupIds, sourceActivityGroupListIds,
				sourceActivityIds);
			// A null from the entity-value builder means the activity is left out without failing
			// the batch.
			if (entityValues == null)
			{
				continue;
			}

			// The sequence advances before each change and the ID is pre-incremented, so with
			// changeId at 10 and no parent changes this activity gets 11.
			randomSequence = randomSequence.Next();
			var change = CreateChange(randomSequence, EntityTypes.Activity, ++changeId, entityValues);
			changes.Add(change);

			// Only the Application schema records the new activity ID for each source activity.
			// Other schemas leave sourceActivityIds unchanged.
			if (!string.Equals(schema.Info.Name, ChangeLogSchemas.Application.Info.Name))
			{
				continue;
			}

			sourceActivityIds[sourceActivity.ActivityId] = change.EntityId;
		}

		return changes.ToArray();
	}

	/// <summary>
	/// Writes the member groups and then the group list, recording the list's new or reused entity
	/// ID. It returns false when any part cannot be resolved.
	/// </summary>
	private bool TryAddActivityGroups(string schemaName, ChangeLogSchema schema, int sourceGroupListId, Dictionary<int, int> sourceActivityFolderIds,
		Dictionary<int, int> sourceActivityGroupIds, Dictionary<int, int> sourceActivityGroupListIds, Dictionary<int, string> entityNames,
		Dictionary<int, SourceGroupList> sourceGroupLists, Dictionary<int, SourceGroup> sourceGroups, Dictionary<int, SourceFolder> sourceFolders,
		List<Change> changes, Dictionary<string, int> groupValues, Dictionary<string, int> groupListValues,
		ref RandomSequence randomSequence, ref int changeId)
	{
		if (!sourceGroupLists.TryGetValue(sourceGroupListId, out var sourceGroupList))
		{
			// A list missing from the loaded map was either written earlier, so it is mapped and
			// true, or was never loadable, so false.
			return sourceActivityGroupListIds.ContainsKey(sourceGroupListId);
		}

		foreach (var sourceGroupId in sourceGroupList.GroupIds)
		{
			// One unresolved member group stops the whole list, and no group list change is made.
			if (!TryAddGroupChange(schemaName, schema, sourceGroupId, sourceActivityFolderIds, sourceActivityGroupIds, entityNames,
				sourceGroups, sourceFolders, changes, groupValues, ref randomSequence, ref changeId))
			{
				return false;
			}
		}

		var entityValues = GetGroupListEntityValues(sourceGroupList, sourceActivityGroupIds);
		// The dedup key joins the mapped group IDs taken from the key property. The separator is a
		// looked-up resource string.
		var sourceGroupListKey = string.Join(ResourceLoader.LookupString(18446),
			entityValues.GetValue<int[]>(schema.Entities[EntityTypes.GroupList].KeyProperty));
		// A list with the same member groups reuses the existing entity, and no new change is
		// written.
		if (groupListValues.ContainsKey(sourceGroupListKey))
		{
			var currentActivityGroupListId = groupListValues[sourceGroupListKey];
			// Removing the list from the loaded map makes later activities sharing it take the
			// early mapped return.
			sourceGroupLists.Remove(sourceGroupList.GroupListId);
			sourceActivityGroupListIds[sourceGroupList.GroupListId] = currentActivityGroupListId;
			return true;
		}

		randomSequence = randomSequence.Next();
		var groupListChange = CreateChange(randomSequence, EntityTypes.GroupList, ++changeId, entityValues);
		changes.Add(groupListChange);
		groupListValues[sourceGroupListKey] = groupListChange.EntityId;
		sourceGroupLists.Remove(sourceGroupList.GroupListId);
		sourceActivityGroupListIds[sourceGroupList.GroupListId] = groupListChange.EntityId;
		return true;
	}

	private static bool TryAddFolderChange(string schemaName, int sourceFolderId, Dictionary<int, int> sourceActivityFolderIds,
		Dictionary<int, SourceFolder> sourceFolders, List<Change> changes, ref RandomSequence randomSequence, ref int changeId)
	{
		// This follows the group-list rule: a folder not in the loaded map counts as resolved only
		// if it is already mapped.
		if (!sourceFolders.TryGetValue(sourceFolderId, out var sourceFolder))
		{
			return sourceActivityFolderIds.ContainsKey(sourceFolderId);
		}

		randomSequence = randomSequence.Next();
		var change = CreateChange(randomSequence, EntityTypes.Folder, ++changeId, GetFolderEntityValues(schemaName, sourceFolder));
		changes.Add(change);
		sourceFolders.Remove(sourceFolder.FolderId);
		sourceActivityFolderIds[sourceFolder.FolderId] = change.EntityId;
		return true;
	}

	/// <summary>
	/// Returns null for entity types whose schema has no key property, so callers must handle that
	/// case.
	/// </summary>
	public static EntityKeyItem BuildEntityKey(Change change, ChangeLogSchema schema)
	{
		var keyProperty = schema.Entities[change.EntityType].KeyProperty;
		if (keyProperty != null)
		{
			return new EntityKeyItem(change.EntityType, FormatValue(change.Values[keyProperty]), change.Timeline.Key, change.EntityId);
		}

		return null;
	}

	private static string FormatValue(object value)
	{
		// JSON gives one stable text form for any key value, including arrays such as group list
		// member IDs.
		return JsonConvert.SerializeObject(value);
	}
}
