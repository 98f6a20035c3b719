using System.Collections.Generic;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace Shared.Storage.Timelines.ChangeLogs
{
    public enum EntityType
    {
        Folder,
        Group,
        GroupList,
        Activity
    }

    public static class EntityTypes
    {
        public const EntityType Folder = EntityType.Folder;
        public const EntityType Group = EntityType.Group;
        public const EntityType GroupList = EntityType.GroupList;
        public const EntityType Activity = EntityType.Activity;
    }

    /// <summary>
    /// The property values of one entity as a change log records them.
    /// </summary>
    public class EntityValues : Dictionary<string, object>
    {
        public T GetValue<T>(string name) => TryGetValue(name, out var value) && value != null ? (T)value : default(T);
    }

    /// <summary>
    /// One entry of a change log: the entity it creates, its values and its place in the sequence.
    /// </summary>
    public sealed class Change
    {
        public int Id { get; }
        public int EntityId { get; }
        public EntityType EntityType { get; }
        public EntityValues Values { get; }
        public RandomSequence Sequence { get; }
        public Timeline Timeline { get; }

        public Change(int id, int entityId, EntityType entityType, EntityValues values, RandomSequence sequence, Timeline timeline = null)
        {
            Id = id;
            EntityId = entityId;
            EntityType = entityType;
            Values = values;
            Sequence = sequence;
            Timeline = timeline;
        }
    }

    /// <summary>
    /// A timeline's change log: the sequence range of its changes and the highest change id.
    /// </summary>
    public sealed class ChangeLog
    {
        public string Id { get; }
        public string SchemaName { get; }
        public RandomSequence FirstSequence { get; }
        public RandomSequence LastSequence { get; }
        public RandomSequence SyncedSequence { get; }
        public int MaxChangeId { get; }

        public ChangeLog(string id, string schemaName, RandomSequence firstSequence, RandomSequence lastSequence, RandomSequence syncedSequence, int maxChangeId)
        {
            Id = id;
            SchemaName = schemaName;
            FirstSequence = firstSequence;
            LastSequence = lastSequence;
            SyncedSequence = syncedSequence;
            MaxChangeId = maxChangeId;
        }

        public ChangeLog WithSequences(RandomSequence firstSequence, RandomSequence lastSequence, RandomSequence syncedSequence) =>
            new ChangeLog(Id, SchemaName, firstSequence, lastSequence, syncedSequence, MaxChangeId);

        public ChangeLog WithMaxChangeId(int maxChangeId) =>
            new ChangeLog(Id, SchemaName, FirstSequence, LastSequence, SyncedSequence, maxChangeId);
    }

    public static class ChangeLogSchemaExtensions
    {
        /// <summary>
        /// True when the timeline type name is the one of the schema, whose timeline holds that
        /// schema's predefined folders and groups.
        /// </summary>
        public static bool ContainsFoldersOfType(this string timelineTypeName, ChangeLogSchema schema) =>
            schema.TimelineType.TypeName != null && string.Equals(timelineTypeName, schema.TimelineType.TypeName);
    }
}
