/*
 * Increments a named counter inside the caller's transaction, creating it at 1 on first use, then
 * reads it back.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;

namespace Shared.Storage.Sqlite.Sequences
{
    /// <summary>
    /// Named counters kept in the Sequence table (Name, ValueInt).
    /// </summary>
    public class SqliteSequence
    {
        public const string CreateTableSql = "CREATE TABLE IF NOT EXISTS Sequence (Name TEXT PRIMARY KEY NOT NULL, ValueInt INTEGER NOT NULL)";

        public async Task<int> NextAsync(IDatabaseTransaction transaction, string name, CancellationToken cancellationToken)
        {
            var parameters = new[] { DbQueryParameter.Create("Name", name) };
            // An UPDATE that affects 0 rows means the name is absent, so the first call inserts 1
            // and returns 1, and the next call returns 2.
            if (await transaction.ExecuteNonQueryAsync("UPDATE Sequence SET ValueInt=ValueInt+1 WHERE Name=@Name", parameters, cancellationToken).ConfigureAwait(false) == 0)
                await transaction.ExecuteNonQueryAsync("INSERT INTO Sequence (Name,ValueInt) VALUES(@Name,1)", parameters, cancellationToken).ConfigureAwait(false);
            // This read runs inside the same transaction, so it sees the value just written.
            return Convert.ToInt32(await transaction.ExecuteScalarAsync("SELECT ValueInt FROM Sequence WHERE Name=@Name", parameters, cancellationToken).ConfigureAwait(false));
        }
    }
}
