/*
 * Builds a SqlDocumentDatabase on the given database with the chosen sequence store.
 */
using Shared.Storage.Databases.Sql;
using Shared.Storage.DocumentDb;
using Shared.Storage.Sqlite.Sequences;

namespace Shared.Storage.Sqlite.DocumentDb
{
    public class SqliteDocumentDatabaseProvider
    {
        private readonly ISqlDatabase database;

        public SqliteDocumentDatabaseProvider(ISqlDatabase database)
        {
            this.database = database;
        }

        /// <summary>
        /// Each call creates a new instance, with its own empty set of type configurations.
        /// </summary>
        public SqlDocumentDatabase Open(SqliteSequence sequence) => new SqlDocumentDatabase(database, sequence);
    }
}
