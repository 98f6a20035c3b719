/*
 * Reads each migration step's data from the source database and reshapes it into the types the
 * target stores take. Where a value refers to a source timeline or server, the MigrationInfo maps
 * swap in the target key or id. Rows whose timeline or instance was not migrated are dropped.
 * Getters that find no stored value give null, and nested view settings that are missing fall back
 * to fixed defaults. Most readers end in ToArray, so the source is read when the method is called,
 * not later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagShortcuts;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.Timesheets;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// The reads of the migration steps: each one reads the source rows and maps them to the types the target stores take.
    /// </summary>
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Gives default(T) when the database settings or their DynamicSettings are missing: null
        /// for a reference type, 0 for an int.
        /// </summary>
        public T GetSerializedSettingsValue<T>(string key, CancellationToken cancellationToken)
        {
            var settings = GetDatabaseSettings(cancellationToken)?.DynamicSettings;
            return settings == null ? default(T) : settings.Get<T>(key);
        }

        /// <summary>
        /// Pairs each tag source instance with its old id; a server tag source gets the target id of its server.
        /// </summary>
        public IEnumerable<Tuple<int, TagSourceInstanceDocument>> ReadTagSourceInstances(MigrationInfo migration, CancellationToken cancellationToken)
        {
            // Id is left unset, because the target store assigns it. Item1 keeps the source
            // DocumentId so the caller can pair the old id with the new one.
            return GetTagSourceInstanceDocuments(cancellationToken)
                .Select(source => Tuple.Create(source.DocumentId, new TagSourceInstanceDocument
                {
                    ServiceProviderId = source.ServiceProviderId,
                    Name = source.Name,
                    StartingTags = source.StartingTags,
                    IsApprovedTagSource = source.IsApprovedTagSource,
                    SerializedSettings = MapServerId(source.SerializedSettings, migration),
                }))
                .ToArray();
        }

        /// <summary>
        /// Only the lists of migrated tag source instances are kept, under the instances' new ids.
        /// </summary>
        public TagCombinationListDto[] ReadTagCombinationLists(Dictionary<int, int> tagSourceInstanceIdMap, CancellationToken cancellationToken)
        {
            // An empty map returns at once, without reading any cache documents.
            if (tagSourceInstanceIdMap.Count == 0)
                return new TagCombinationListDto[0];
            // Caches whose instance is not in the map are dropped. For example, with the map
            // {5→12}, the cache for instance 5 becomes a list for instance 12, and the cache for
            // instance 7 is skipped. Null Tags gives an empty Combinations array.
            return GetTagSourceInstanceCacheDocuments(cancellationToken)
                .Where(cache => tagSourceInstanceIdMap.ContainsKey(cache.TagSourceInstanceId))
                .Select(cache => new TagCombinationListDto
                {
                    TagSourceInstanceId = tagSourceInstanceIdMap[cache.TagSourceInstanceId],
                    Combinations = (cache.Tags ?? new SourceTagSourceItem[0]).Select(item => new TagCombinationDto { Tags = item.Tags, Notes = item.Notes }).ToArray(),
                })
                .ToArray();
        }

        /// <summary>
        /// Builds one TagShortcut for each source shortcut, in source order.
        /// </summary>
        public TagShortcut[] ReadTagShortcuts(CancellationToken cancellationToken) =>
            GetTagShortcuts(cancellationToken).Select(shortcut => new TagShortcut(shortcut.TagGroups, shortcut.Notes, shortcut.Key)).ToArray();

        /// <summary>
        /// The null-conditional gives null, not an empty array, when the source has no pinned tags.
        /// </summary>
        public PinnedTag[] ReadPinnedTags(CancellationToken cancellationToken) =>
            GetPinnedTags(cancellationToken)?.Select(tag => new PinnedTag(tag.Groups, tag.IsBillable, tag.Notes, tag.IsApproved, tag.PinIndex)).ToArray();

        /// <summary>
        /// A group keeps its source id, its place in the source order, and the statistics its Groups JSON holds.
        /// </summary>
        public IEnumerable<StatisticsGroupDto> QueryStatisticsGroups(CancellationToken cancellationToken)
        {
            // The Select index is the group's position in the source order; the third group read
            // gets 2. A null or empty Groups string gives an empty statistics array, and anything
            // else is read with JsonSettings.Default.
            return GetStatisticsGroups(cancellationToken)
                .Select((group, index) => new StatisticsGroupDto(
                    (int)group.Id, group.Name, 0, index, null, null, null, default(DateTime),
                    string.IsNullOrEmpty(group.Groups) ? new StatisticsDto[0] : JsonConvert.DeserializeObject<StatisticsDto[]>(group.Groups, JsonSettings.Default)))
                .ToArray();
        }

        /// <summary>
        /// The selected timelines are given the keys of their target timelines; a timeline that was not migrated is left out.
        /// </summary>
        public IEnumerable<Timesheet> QueryTimesheets(MigrationInfo migration, CancellationToken cancellationToken)
        {
            // When a view save is missing, each field takes its fallback: date range type Today,
            // dates 0, flags false, precision 0 and the default rounding option. ColumnTypes stays
            // null.
            return GetTimeSheets(cancellationToken)
                .Select(source => new Timesheet
                {
                    Name = source.Name,
                    NameTranslationKey = source.NameTranslationKey,
                    Filter = source.Filter,
                    UseTimeFormat = source.UseTimeFormat,
                    TotalBy = source.TotalByViewSave,
                    DateRangeType = (int)(source.DateRangeViewSave?.DateRangeType ?? SourceDateRangeType.Today),
                    DateFrom = source.DateRangeViewSave?.From ?? 0,
                    DateTo = source.DateRangeViewSave?.To ?? 0,
                    IncludeComments = source.ColumnsViewSave?.IncludeComments ?? false,
                    HideZeroResultColumns = source.ColumnsViewSave?.HideZeroResultColumns ?? false,
                    ColumnTypes = source.ColumnsViewSave?.ColumnTypes,
                    EnableRounding = source.RoundViewSave?.EnableRounding ?? false,
                    RoundingPrecision = source.RoundViewSave?.RoundingPrecision ?? 0,
                    RoundingOption = source.RoundViewSave?.RoundingOption ?? default(Oblatix.CyveTor.Shared.TimeSheet.RoundingOption),
                    NeverRoundToZero = source.RoundViewSave?.NeverRoundToZero ?? false,
                    TimelineKeys = MapTimelineKeys(source.TimelineSelectViewSave?.SelectedTimelines, migration),
                })
                .ToArray();
        }

        /// <summary>
        /// This reader and the three that follow return null when the source holds no value for
        /// their option.
        /// </summary>
        public LastActiveTagController QueryLastActiveTag(CancellationToken cancellationToken)
        {
            var source = GetLastActiveTagController(cancellationToken);
            return source == null ? null : new LastActiveTagController(source.ControllerName);
        }

        public LastStopwatchTag QueryLastActiveStopwatchTag(CancellationToken cancellationToken)
        {
            var source = GetLastStopwatchTag(cancellationToken);
            return source == null ? null : new LastStopwatchTag(source.LastTags, source.LastNotes);
        }

        public LastTimerDurations QueryLastActiveTimerDurations(CancellationToken cancellationToken)
        {
            var source = GetLastTimerDurations(cancellationToken);
            // A null duration list stays null because of the ?. operator, instead of becoming an
            // empty list.
            return source == null ? null : new LastTimerDurations(source.LastTimerDurationList?.Select(pair => new LastDurationKeyValuePair(pair.Key, pair.Value)).ToList());
        }

        public LastPomodoroTag QueryLastActivePomodoroTag(CancellationToken cancellationToken)
        {
            var source = GetLastPomodoroTag(cancellationToken);
            return source == null
                ? null
                : new LastPomodoroTag(new TagNoteCombination(source.LastWorkTags, source.LastWorkNotes), new TagNoteCombination(source.LastBreakTags, source.LastBreakNotes));
        }

        /// <summary>
        /// A search whose timeline was not migrated is left out.
        /// </summary>
        public RecentSearches ReadRecentSearches(MigrationInfo migration, CancellationToken cancellationToken)
        {
            var source = GetRecentSearches(cancellationToken);
            if (source == null)
                return null;
            // Null Searches counts as none. For example, searches on timelines 3 and 9 where only
            // 3 was migrated give one search, carrying timeline 3's target key.
            return new RecentSearches((source.Searches ?? new RecentSearch.SourceRecentSearch[0])
                .Where(search => migration.SourceTimelineIdToTargetTimelineMap.ContainsKey(search.TimelineId))
                .Select(search => new Target.RecentSearch.RecentSearch(search.SearchText, migration.SourceTimelineIdToTargetTimelineMap[search.TimelineId].TimelineKey))
                .ToArray());
        }

        public QuickBooksSettings ReadQuickBooksSettings(CancellationToken cancellationToken)
        {
            var source = GetQuickBooksExportSettings(cancellationToken);
            // Values is handed over as the same dictionary reference.
            return source == null ? null : new QuickBooksSettings { Values = source.Values };
        }

        /// <summary>
        /// Source ids come as text. An id that is not a number, or whose timeline was not migrated,
        /// is dropped. For example, ["4","x","7"] with only 4 mapped gives just the key of timeline
        /// 4.
        /// </summary>
        private static string[] MapTimelineKeys(string[] sourceTimelineIds, MigrationInfo migration)
        {
            return (sourceTimelineIds ?? new string[0])
                .Select(id => int.TryParse(id, out var timelineId) && migration.SourceTimelineIdToTargetTimelineMap.TryGetValue(timelineId, out var timeline) ? timeline.TimelineKey : null)
                .Where(key => key != null)
                .ToArray();
        }

        /// <summary>
        /// Only text that starts with a JSON object is rewritten; null, empty or other text comes
        /// back unchanged.
        /// </summary>
        private static string MapServerId(string serializedSettings, MigrationInfo migration)
        {
            if (string.IsNullOrEmpty(serializedSettings) || !serializedSettings.TrimStart().StartsWith("{"))
                return serializedSettings;
            var settings = JsonConvert.DeserializeObject<SourceServerTagSourceSettings>(serializedSettings, JsonSettings.Default);
            // A server id with no target mapping leaves the settings text as it was.
            if (!migration.SourceServerIdToTargetServerIdMap.TryGetValue(settings.ServerId, out var targetServerId))
                return serializedSettings;
            // The text is parsed again as a JObject so every other property stays as it was and
            // only ServerId is replaced. For example, {"ServerId":3,"X":1} with 3→8 becomes
            // {"ServerId":8,"X":1}, written with no whitespace.
            var json = JObject.Parse(serializedSettings);
            json[nameof(SourceServerTagSourceSettings.ServerId)] = targetServerId;
            return json.ToString(Formatting.None);
        }
    }
}
