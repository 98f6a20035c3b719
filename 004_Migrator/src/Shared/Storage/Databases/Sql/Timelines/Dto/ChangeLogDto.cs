/*
 * Holds a change log in flat, storable form, with its sequences as nullable longs. It converts
 * back to a SqlChangeLog by turning each present value into a RandomSequence and each missing one
 * into null. SqlChangeLog.ToDto does the reverse conversion.
 */
using Shared.Storage.Timelines.ChangeLogs;

namespace Shared.Storage.Databases.Sql.Timelines.Dto
{
    /// <summary>
    /// The stored form of a change log.
    /// </summary>
    public class ChangeLogDto
    {
        public string Id { get; set; }
        public string SchemaName { get; set; }
        public string TableName { get; set; }
        public long? FirstSequence { get; set; }
        public long? LastSequence { get; set; }
        public long? SyncedSequence { get; set; }
        public int MaxChangeId { get; set; }
    }

    public static class ChangeLogDtoExtensions
    {
        /// <summary>
        /// A null DTO gives a null SqlChangeLog instead of throwing.
        /// </summary>
        public static SqlChangeLog ToSqlChangeLog(this ChangeLogDto dto) => dto == null
            ? null
            : new SqlChangeLog(new ChangeLog(dto.Id, dto.SchemaName, ToSequence(dto.FirstSequence), ToSequence(dto.LastSequence), ToSequence(dto.SyncedSequence), dto.MaxChangeId), dto.TableName);

        private static RandomSequence ToSequence(long? value) => value.HasValue ? new RandomSequence(value.Value) : null;
    }

    public class EnvironmentDocument
    {
        public string Id { get; set; }
    }
}
