/*
 * Pairs a change log with the key that names its two tables, converts it to its stored DTO, and
 * creates those tables. The table names are "Changes_" and "Contents_" followed by the key. The
 * provider creates both tables if they are missing. It also describes the content table as a
 * DbTable, so IDatabaseTransaction.InsertAsync can write (ContentId, Content) rows into it.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases.Sql.Timelines.Dto;
using Shared.Storage.Timelines.ChangeLogs;

namespace Shared.Storage.Databases.Sql.Timelines
{
    /// <summary>
    /// A change log together with the suffix of its change and content tables.
    /// </summary>
    public sealed class SqlChangeLog
    {
        public ChangeLog ChangeLog { get; }
        public string TableName { get; }

        public SqlChangeLog(ChangeLog changeLog, string tableName)
        {
            ChangeLog = changeLog;
            TableName = tableName;
        }

        /// <summary>
        /// Sequences that are not set become null here, and ToSqlChangeLog turns them back into
        /// null.
        /// </summary>
        public ChangeLogDto ToDto() => new ChangeLogDto
        {
            Id = ChangeLog.Id,
            SchemaName = ChangeLog.SchemaName,
            TableName = TableName,
            FirstSequence = ChangeLog.FirstSequence?.Value,
            LastSequence = ChangeLog.LastSequence?.Value,
            SyncedSequence = ChangeLog.SyncedSequence?.Value,
            MaxChangeId = ChangeLog.MaxChangeId
        };
    }

    public static class ChangeLogTables
    {
        /// <summary>
        /// The key is appended unescaped, so "abc" gives "Changes_abc"; the key must keep the
        /// result a valid identifier.
        /// </summary>
        public static string GetChangeTableName(string changeLogKey) => "Changes_" + changeLogKey;

        public static string GetContentTableName(string changeLogKey) => "Contents_" + changeLogKey;
    }

    public interface ISqlTimelineDatabaseProvider
    {
        DbTable GetContentDbTable(string changeLogKey);

        Task CreateTablesAsync(IDatabaseTransaction transaction, string changeLogKey, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Each change log has a change table (sequence, content id) and a content table (content id,
    /// serialized changes).
    /// </summary>
    public class SqlTimelineDatabaseProvider : ISqlTimelineDatabaseProvider
    {
        /// <summary>
        /// These column names must match the content table that CreateTablesAsync creates below.
        /// </summary>
        public DbTable GetContentDbTable(string changeLogKey) => new DbTable(ChangeLogTables.GetContentTableName(changeLogKey), "ContentId", "Content");

        public async Task CreateTablesAsync(IDatabaseTransaction transaction, string changeLogKey, CancellationToken cancellationToken)
        {
            // The change table has no key; its rows point at content rows through ContentId.
            await transaction.ExecuteNonQueryAsync("CREATE TABLE IF NOT EXISTS " + ChangeLogTables.GetChangeTableName(changeLogKey) +
                " (Sequence INTEGER NOT NULL, ContentId INTEGER NOT NULL)", null, cancellationToken).ConfigureAwait(false);
            // In SQLite, ContentId as INTEGER PRIMARY KEY is the row id, so inserting a ContentId
            // that already exists fails.
            await transaction.ExecuteNonQueryAsync("CREATE TABLE IF NOT EXISTS " + ChangeLogTables.GetContentTableName(changeLogKey) +
                " (ContentId INTEGER PRIMARY KEY, Content BLOB NOT NULL)", null, cancellationToken).ConfigureAwait(false);
        }
    }
}
