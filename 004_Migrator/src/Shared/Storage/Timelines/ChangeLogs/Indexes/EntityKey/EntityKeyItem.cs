/*
 * Defines one row of a timeline's entity-key index and the SQL store that writes such rows into
 * the EntityKeyIndex table inside a caller's transaction. An item is built either from explicit
 * parts or from a Change and the timeline id. AddAsync inserts one row per item in enumeration
 * order, so all rows commit or roll back with the transaction. The table must exist first, which
 * CreateTableSql ensures.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;
using Shared.Storage.Timelines;

namespace Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey
{
    /// <summary>
    /// Finds an entity of a timeline by its key value.
    /// </summary>
    public sealed class EntityKeyItem
    {
        public EntityType EntityType { get; }
        public string Key { get; }
        public string Timeline { get; }
        public int EntityId { get; }

        public EntityKeyItem(EntityType entityType, string key, TimelineKey timelineKey, int entityId)
        {
            EntityType = entityType;
            Key = key;
            // A null timelineKey leaves Timeline null. The Timeline column is NOT NULL, so such an
            // item cannot be inserted.
            Timeline = timelineKey?.Value;
            EntityId = entityId;
        }

        /// <summary>
        /// Key is not set here and stays null, which the nullable Key column accepts.
        /// </summary>
        public EntityKeyItem(Change change, string timelineId)
        {
            EntityType = change.EntityType;
            Timeline = timelineId;
            EntityId = change.EntityId;
        }
    }

    public interface IChangeLogEntityKeyIndexDatabase
    {
        Task AddAsync(IDatabaseTransaction transaction, IEnumerable<EntityKeyItem> items, CancellationToken cancellationToken);
    }

    public class SqlChangeLogEntityKeyIndexDatabase : IChangeLogEntityKeyIndexDatabase
    {
        /// <summary>
        /// IF NOT EXISTS lets this statement run again against a database that already has the
        /// table.
        /// </summary>
        public const string CreateTableSql =
            "CREATE TABLE IF NOT EXISTS EntityKeyIndex (Timeline TEXT NOT NULL, EntityType INTEGER NOT NULL, Key TEXT, EntityId INTEGER NOT NULL)";

        public async Task AddAsync(IDatabaseTransaction transaction, IEnumerable<EntityKeyItem> items, CancellationToken cancellationToken)
        {
            foreach (var item in items)
            {
                // EntityType is stored as its enum number, for example Folder as 0 and Activity as
                // 3. Parameters carry every value, so keys containing quotes are stored as they
                // are.
                await transaction.ExecuteNonQueryAsync("INSERT INTO EntityKeyIndex (Timeline, EntityType, Key, EntityId) VALUES(@Timeline, @EntityType, @Key, @EntityId)", new[]
                {
                    DbQueryParameter.Create("Timeline", item.Timeline),
                    DbQueryParameter.Create("EntityType", (int)item.EntityType),
                    DbQueryParameter.Create("Key", item.Key),
                    DbQueryParameter.Create("EntityId", item.EntityId)
                }, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
