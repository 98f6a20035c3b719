/*
 * Describes change log schemas: a name, a timeline type name and, for each entity type, the
 * property that serves as the entity's key. Every schema gets the same entity map from the
 * constructor, so schemas differ only in name and timeline type. ChangeLogSchemas holds the three
 * fixed instances.
 */
using System.Collections.Generic;

namespace Shared.Storage.Timelines.ChangeLogs.Schema
{
    public sealed class ChangeLogSchemaInfo
    {
        public string Name { get; }

        public ChangeLogSchemaInfo(string name)
        {
            Name = name;
        }
    }

    public sealed class ChangeLogTimelineType
    {
        /// <summary>
        /// Null for the Application schema, and ContainsFoldersOfType returns false for a null
        /// TypeName.
        /// </summary>
        public string TypeName { get; }

        public ChangeLogTimelineType(string typeName)
        {
            TypeName = typeName;
        }
    }

    public sealed class EntitySchema
    {
        /// <summary>
        /// The value that identifies the entity within its change log; null when it has none.
        /// </summary>
        public string KeyProperty { get; }

        public EntitySchema(string keyProperty)
        {
            KeyProperty = keyProperty;
        }
    }

    public sealed class ChangeLogSchema
    {
        public ChangeLogSchemaInfo Info { get; }
        public ChangeLogTimelineType TimelineType { get; }
        public IReadOnlyDictionary<EntityType, EntitySchema> Entities { get; }

        public ChangeLogSchema(string name, string timelineTypeName)
        {
            Info = new ChangeLogSchemaInfo(name);
            TimelineType = new ChangeLogTimelineType(timelineTypeName);
            // Folder and Group are keyed by "Key" and GroupList by "GroupIds". Activity has no key
            // property.
            Entities = new Dictionary<EntityType, EntitySchema>
            {
                { EntityType.Folder, new EntitySchema("Key") },
                { EntityType.Group, new EntitySchema("Key") },
                { EntityType.GroupList, new EntitySchema("GroupIds") },
                { EntityType.Activity, new EntitySchema(null) }
            };
        }
    }

    /// <summary>
    /// The known change log schemas. Application is the schema of ordinary timelines; Document and
    /// ComputerUsage timelines also hold predefined folders and groups.
    /// </summary>
    public static class ChangeLogSchemas
    {
        /// <summary>
        /// Its null timeline type name means no timeline type name ever matches this schema.
        /// </summary>
        public static readonly ChangeLogSchema Application = new ChangeLogSchema("Application", null);
        public static readonly ChangeLogSchema Document = new ChangeLogSchema("Document", "Document");
        public static readonly ChangeLogSchema ComputerUsage = new ChangeLogSchema("ComputerUsage", "ComputerUsage");

        /// <summary>
        /// Lists the three schemas in declaration order, for code that must visit each one.
        /// </summary>
        public static readonly ChangeLogSchema[] All = { Application, Document, ComputerUsage };
    }
}
