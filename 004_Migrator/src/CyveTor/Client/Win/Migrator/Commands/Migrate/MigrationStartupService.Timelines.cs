/*
 * Moves the source database's timelines into the new storage. LoadTimelinesAsync creates each
 * target timeline in its own transaction and hands it to the change-log migration, while the
 * helpers turn source folders, groups, group lists and activities into entity values and changes.
 * Source ids are translated to target entity ids through dictionaries that fill as entities are
 * added. Folders must therefore be mapped before their groups, and groups before the group lists
 * and activities that name them. SaveChangesAsync writes the queued changes in content rows.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Helpers;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Extensions;
using CyveTor.Client.Win.Migrator.Infrastructure;
using Shared.Storage;
using Shared.Storage.Databases;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate;

internal partial class MigrationStartupService
{
	/// <summary>
	/// Changes serialized into one content row; a save that is not final leaves a smaller rest
	/// queued for the next one.
	/// </summary>
	private const int ChangesPerContent = 100;

	/// <summary>
	/// Creates a target timeline and its view timeline for each source timeline, then carries its
	/// folders, groups, group lists and activities into the timeline's change log, one transaction
	/// per timeline.
	/// </summary>
	private async Task LoadTimelinesAsync(MigrationInfo migrationInfo, CancellationToken cancellationToken)
	{
		var orderClosure = new TimelineOrderClosure { owner = this, cancellationToken = cancellationToken };
		// Timelines run from fewest to most activities; OrderBy is stable, so the order from
		// OrderTimelines decides ties.
		var sourceTimelines = OrderTimelines(sourceDatabaseReader.GetTimelines(cancellationToken))
			.Select(timeline => new { Timeline = timeline, ActivityCount = orderClosure.CountActivities(timeline) })
			.OrderBy(pair => pair.ActivityCount).ToArray();
		var totalCount = sourceTimelines.Sum(pair => pair.ActivityCount);
		// This map spans all timelines, so activity ids mapped for one timeline stay available to
		// the later ones.
		var activityIdMap = new Dictionary<int, int>();

		for (var i = 0; i < sourceTimelines.Length; i++)
		{
			var source = sourceTimelines[i].Timeline;
			using (var transaction = await sqlDatabase.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
			{
				var timeline = await timelineService.CreateTimelineAsync(transaction, source.GetSchemaName(), cancellationToken).ConfigureAwait(false);
				var viewTimeline = await targetCoreDatabase.CreateViewTimelineAsync(transaction, source, timeline.Key.Value, migrationInfo, cancellationToken).ConfigureAwait(false);
				// Without a view timeline the loop moves on before Commit, so nothing done in this
				// transaction is committed.
				if (viewTimeline == null)
					continue;

				migrationInfo.SourceTimelineIdToTargetTimelineMap[source.TimelineId] = viewTimeline;
				var result = await MigrateChangeLogAsync(timeline, transaction, sourceTimelines[i].ActivityCount, totalCount, source, activityIdMap, cancellationToken).ConfigureAwait(false);
				// A null result adds no entity keys to the index; the transaction is still
				// committed.
				if (result != null)
					await changeLogEntityKeyIndex.AddAsync(transaction, result.Item2, cancellationToken).ConfigureAwait(false);
				transaction.Commit();
			}
		}
	}

	/// <summary>
	/// Adds a change for a pending source group, adding its folder first, and records the group's
	/// target id. It returns false when the group or its folder cannot be mapped. A group whose key
	/// matches one already added is mapped to that entity instead of getting a new change.
	/// </summary>
	private bool TryAddGroupChange(string schemaName, ChangeLogSchema schema, int sourceGroupId, Dictionary<int, int> sourceActivityFolderIds,
		Dictionary<int, int> sourceActivityGroupIds, Dictionary<int, string> entityNames, Dictionary<int, SourceGroup> sourceGroups,
		Dictionary<int, SourceFolder> sourceFolders, List<Change> changes, Dictionary<string, int> groupValues,
		ref RandomSequence randomSequence, ref int changeId)
	{
		// A group no longer pending was either handled earlier, which counts as success, or never
		// existed.
		if (!sourceGroups.TryGetValue(sourceGroupId, out var sourceGroup))
			return sourceActivityGroupIds.ContainsKey(sourceGroupId);

		// The folder goes first because GetGroupEntityValues looks up its target id and would
		// throw otherwise.
		if (sourceGroup.FolderId != null &&
			!TryAddFolderChange(schemaName, sourceGroup.FolderId.Value, sourceActivityFolderIds, sourceFolders, changes, ref randomSequence, ref changeId))
			return false;

		var entityValues = GetGroupEntityValues(sourceGroup, sourceActivityFolderIds);
		var groupKey = entityValues.GetValue<string>(schema.Entities[EntityTypes.Group].KeyProperty);
		// Removed before the duplicate check, so each source group is handled once whichever
		// branch it takes.
		sourceGroups.Remove(sourceGroup.GroupId);
		// If source groups 5 and 7 are both keyed "A", 5 gets a new change with entity id N and 7
		// is mapped to N without one.
		if (groupKey != null && groupValues.TryGetValue(groupKey, out var existingGroupId))
		{
			sourceActivityGroupIds[sourceGroup.GroupId] = existingGroupId;
			return true;
		}

		// The sequence advances only when a change is really created.
		randomSequence = randomSequence.Next();
		var change = CreateChange(randomSequence, EntityTypes.Group, ++changeId, entityValues);
		changes.Add(change);
		if (groupKey != null)
			groupValues[groupKey] = change.EntityId;
		entityNames[change.EntityId] = groupKey;
		sourceActivityGroupIds[sourceGroup.GroupId] = change.EntityId;
		return true;
	}

	/// <summary>
	/// changeId is passed as both of Change's first two arguments.
	/// </summary>
	private static Change CreateChange(RandomSequence randomSequence, EntityType entityType, int changeId, EntityValues entityValues)
	{
		return new Change(changeId, changeId, entityType, entityValues, randomSequence);
	}

	private static EntityValues GetFolderEntityValues(string schemaName, SourceFolder sourceFolder)
	{
		return new EntityValues
		{
			{ "Name", sourceFolder.DisplayName },
			{ "Key", sourceFolder.Key },
			{ "Color", sourceFolder.Color }
		};
	}

	private static EntityValues GetGroupEntityValues(SourceGroup sourceGroup, Dictionary<int, int> sourceActivityFolderIds)
	{
		return new EntityValues
		{
			{ "Name", sourceGroup.DisplayName },
			{ "Key", sourceGroup.Key },
			{ "Color", sourceGroup.Color },
			{ "FolderId", sourceGroup.FolderId == null ? (int?)null : sourceActivityFolderIds[sourceGroup.FolderId.Value] }
		};
	}

	/// <summary>
	/// Every group in the list must already be mapped, or the lookup throws KeyNotFoundException.
	/// </summary>
	private EntityValues GetGroupListEntityValues(SourceGroupList sourceGroupList, Dictionary<int, int> sourceActivityGroupIds)
	{
		return new EntityValues
		{
			{ "GroupIds", sourceGroupList.GroupIds.Select(groupId => sourceActivityGroupIds[groupId]).ToArray() },
			{ "Color", sourceGroupList.Color },
			{ "DeleteWhenNotUsed", sourceGroupList.DeleteWhenNotUsed }
		};
	}

	/// <summary>
	/// The activity's values with its group and group list mapped to their target ids, and the
	/// values of its text data; CollectChanges maps its group and group list before it asks.
	/// </summary>
	private EntityValues GetActivityEntityValues(string schemaName, SourceActivity sourceActivity, Dictionary<int, string> entityNames,
		Dictionary<int, int> sourceActivityGroupIds, Dictionary<int, int> sourceActivityGroupListIds, Dictionary<int, int> sourceActivityIds)
	{
		var entityValues = new EntityValues();
		// Text-data values go in first, so the fixed properties set below replace any with the
		// same name.
		foreach (var value in SourceEntityTextDataHelper.GetMappedValuesFromTextData(sourceActivity.TextData, sourceActivityIds))
			entityValues[value.Key] = value.Value;
		entityValues["Name"] = sourceActivity.DisplayName;
		entityValues["StartTime"] = sourceActivity.StartTime;
		entityValues["EndTime"] = sourceActivity.EndTime;
		// A null source id stays null; a set id must already be mapped.
		entityValues["GroupId"] = sourceActivity.GroupId == null ? (int?)null : sourceActivityGroupIds[sourceActivity.GroupId.Value];
		entityValues["GroupListId"] = sourceActivity.GroupListId == null ? (int?)null : sourceActivityGroupListIds[sourceActivity.GroupListId.Value];
		return entityValues;
	}

	/// <summary>
	/// Writes the queued changes into the change log's content and change tables, in content rows of
	/// ChangesPerContent changes; Item1 is the count saved so far, Item2 the count saved now.
	/// </summary>
	private async Task<Tuple<int, int>> SaveChangesAsync(IDatabaseTransaction transaction, ConcurrentQueue<Change> changes, int processedCount,
		string tableName, string changeLogId, bool isFinal, CancellationToken cancellationToken)
	{
		// With 250 queued, a save that is not final stores 200 and leaves 50; a final save stores
		// all 250 as rows of 100, 100 and 50.
		var count = isFinal ? changes.Count : changes.Count - changes.Count % ChangesPerContent;
		var pending = changes.DequeueRange(count).ToArray();
		var contents = EnumerableHelper.Batch(pending, ChangesPerContent)
			.Select(batch => batch.ToArray())
			.Select(ActivityPredicates.Instance.PairChangesWithIndex)
			.Select(ActivityPredicates.Instance.SerializeChanges);
		foreach (var content in contents)
		{
			// A content row takes the largest sort key among its changes as its id, and the change
			// row reuses that value for both ids.
			var contentId = content.Changes.Max(ActivityPredicates.Instance.ChangeSortKey);
			await targetCoreDatabase.CreateContentRowAsync(transaction, tableName, contentId, content.Content, cancellationToken).ConfigureAwait(false);
			await targetCoreDatabase.CreateChangeRowAsync(transaction, tableName, contentId, contentId, cancellationToken).ConfigureAwait(false);
		}

		return Tuple.Create(processedCount + pending.Length, pending.Length);
	}

	internal sealed partial class ActivityPredicates
	{
		/// <summary>
		/// Returns the timeline's display order; GetTimelineEndKey returns its id.
		/// </summary>
		internal int GetTimelineStartKey(SourceTimeline timeline)
		{
			return timeline.DisplayOrder;
		}

		internal int GetTimelineEndKey(SourceTimeline timeline)
		{
			return timeline.TimelineId;
		}
	}
}
