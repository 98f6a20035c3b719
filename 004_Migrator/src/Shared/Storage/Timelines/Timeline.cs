using System;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Databases.Sql.Timelines.Dto;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.Timelines
{
    public sealed class TimelineKey
    {
        public string Value { get; }

        public TimelineKey(string value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// A target timeline: its key, and the id of the change log that holds its entities.
    /// </summary>
    public sealed class Timeline
    {
        public string Id { get; }
        public TimelineKey Key { get; }

        public Timeline(string id, TimelineKey key)
        {
            Id = id;
            Key = key;
        }
    }

    public interface ITimelineService
    {
        Task<Timeline> CreateTimelineAsync(IDatabaseTransaction transaction, string schemaName, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Creates a timeline on the SQLite storage: a new key, its change log document and the change
    /// log's change and content tables.
    /// </summary>
    public class SqlTimelineService : ITimelineService
    {
        private readonly SqlDocumentDatabase documentDb;
        private readonly ISqlTimelineDatabaseProvider timelineProvider;

        public SqlTimelineService(SqlDocumentDatabase documentDb, ISqlTimelineDatabaseProvider timelineProvider)
        {
            this.documentDb = documentDb;
            this.timelineProvider = timelineProvider;
        }

        public async Task<Timeline> CreateTimelineAsync(IDatabaseTransaction transaction, string schemaName, CancellationToken cancellationToken)
        {
            var key = Guid.NewGuid().ToString("N");
            await timelineProvider.CreateTablesAsync(transaction, key, cancellationToken).ConfigureAwait(false);
            await documentDb.CreateAsync(transaction, new ChangeLogDto { Id = key, SchemaName = schemaName, TableName = key }, cancellationToken).ConfigureAwait(false);
            return new Timeline(key, new TimelineKey(key));
        }
    }
}
