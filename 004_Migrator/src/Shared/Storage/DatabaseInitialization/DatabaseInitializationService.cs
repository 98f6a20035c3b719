/*
 * At startup, runs the table creation statements for documents, named sequences and the change log
 * entity key index, all in one transaction, and then lets startup continue. The document and
 * sequence statements use IF NOT EXISTS, so running them against a database that already has those
 * tables leaves it unchanged. Stopping does nothing.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.StartupServices;
using Shared.Storage.Databases.Sql;
using Shared.Storage.DocumentDb;
using Shared.Storage.Sqlite.Sequences;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;

namespace Shared.Storage.DatabaseInitialization
{
    /// <summary>
    /// Creates the tables of the storage database that are not there yet: the documents and the
    /// named sequences.
    /// </summary>
    public class DatabaseInitializationService : IStartupService
    {
        private readonly ISqlDatabase database;

        public DatabaseInitializationService(ISqlDatabase database)
        {
            this.database = database;
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            using (var transaction = await database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                // Nothing is committed until all three statements succeed, so a failure partway
                // leaves none of them applied.
                foreach (var sql in new[] { SqlDocumentDatabase.CreateTableSql, SqliteSequence.CreateTableSql, SqlChangeLogEntityKeyIndexDatabase.CreateTableSql })
                    await transaction.ExecuteNonQueryAsync(sql, null, cancellationToken).ConfigureAwait(false);
                transaction.Commit();
            }
            return StartupServiceStartResult.Continue;
        }

        /// <summary>
        /// Returns an already completed task because there is nothing to release.
        /// </summary>
        public Task StopAsync(CancellationToken cancellationToken) => Task.FromResult(true);
    }
}
