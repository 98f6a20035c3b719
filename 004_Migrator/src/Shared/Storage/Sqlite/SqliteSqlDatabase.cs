/*
 * Implements the storage contracts on SQLite through Mono.Data.Sqlite. It provides connection
 * strings, a database that opens a new connection and transaction for each BeginTransactionAsync
 * call, and a transaction wrapper. The wrapper runs each statement synchronously on its connection
 * and returns already completed tasks. Disposing the wrapper disposes the transaction and then the
 * connection, so each transaction owns its connection. Cancellation is checked only before a
 * connection opens and before each command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mono.Data.Sqlite;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;

namespace Shared.Storage.Sqlite
{
    public interface ISqliteConnectionStringFactory
    {
        string Create(string databasePath, string password, bool createIfMissing);
    }

    public interface ISqliteDatabaseProvider
    {
        ISqlDatabase GetDatabase(string connectionString);
    }

    public class SqliteConnectionStringFactory : ISqliteConnectionStringFactory
    {
        public string Create(string databasePath, string password, bool createIfMissing)
        {
            // With createIfMissing false, FailIfMissing is true, so opening a database file that
            // does not exist fails instead of creating one.
            var builder = new SqliteConnectionStringBuilder { DataSource = databasePath, Version = 3, FailIfMissing = !createIfMissing };
            // A null or empty password leaves the Password setting out of the connection string.
            if (!string.IsNullOrEmpty(password))
                builder.Password = password;
            return builder.ConnectionString;
        }
    }

    public class SqliteDatabaseProvider : ISqliteDatabaseProvider
    {
        /// <summary>
        /// No connection is opened here; that waits for BeginTransactionAsync.
        /// </summary>
        public ISqlDatabase GetDatabase(string connectionString) => new SqliteSqlDatabase(connectionString);
    }

    public class SqliteSqlDatabaseProvider : SqliteDatabaseProvider
    {
    }

    public class SqliteSqlDatabase : ISqlDatabase
    {
        private readonly string connectionString;

        public SqliteSqlDatabase(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public Task<IDatabaseTransaction> BeginTransactionAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Each transaction gets its own connection, which is disposed together with it.
            var connection = new SqliteConnection(connectionString);
            connection.Open();
            return Task.FromResult<IDatabaseTransaction>(new SqliteDatabaseTransaction(connection));
        }
    }

    internal sealed class SqliteDatabaseTransaction : IDatabaseTransaction
    {
        private readonly SqliteConnection connection;
        private readonly SqliteTransaction transaction;

        public SqliteDatabaseTransaction(SqliteConnection connection)
        {
            this.connection = connection;
            // The transaction starts at construction, and CreateCommand attaches every command to
            // it.
            transaction = connection.BeginTransaction();
        }

        public void Commit() => transaction.Commit();

        public Task<int> ExecuteNonQueryAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken)
        {
            // The command is disposed once it has run; the affected row count comes back as a
            // completed task.
            using (var command = CreateCommand(sql, parameters, cancellationToken))
                return Task.FromResult(command.ExecuteNonQuery());
        }

        public Task<object> ExecuteScalarAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken)
        {
            using (var command = CreateCommand(sql, parameters, cancellationToken))
            {
                var value = command.ExecuteScalar();
                // DBNull becomes null. ExecuteScalar itself returns null when there is no row.
                return Task.FromResult(value is DBNull ? null : value);
            }
        }

        public Task<IList<object[]>> QueryAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken)
        {
            var rows = new List<object[]>();
            using (var command = CreateCommand(sql, parameters, cancellationToken))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    // DBNull values become null, so callers that cast a column to string get null
                    // for SQL NULL.
                    rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                }
            }
            return Task.FromResult<IList<object[]>>(rows);
        }

        public async Task InsertAsync(DbTable table, DbRow[] rows, CancellationToken cancellationToken)
        {
            // For GetContentDbTable("abc") this builds "INSERT INTO Contents_abc
            // (ContentId,Content) VALUES(@Id,@Data)".
            var sql = "INSERT INTO " + table.Name + " (" + table.KeyColumn + "," + table.DataColumn + ") VALUES(@Id,@Data)";
            // One statement runs per row, in array order; a failure partway leaves the earlier
            // rows written but uncommitted.
            foreach (var row in rows)
                await ExecuteNonQueryAsync(sql, new[] { DbQueryParameter.Create("Id", row.Id), DbQueryParameter.Create("Data", row.Data) }, cancellationToken).ConfigureAwait(false);
        }

        private SqliteCommand CreateCommand(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var command = connection.CreateCommand();
            // Without this, the command would not run inside the open transaction.
            command.Transaction = transaction;
            command.CommandText = sql;
            foreach (var parameter in parameters ?? new DbQueryParameter[0])
                command.Parameters.AddWithValue("@" + parameter.Name, parameter.Value ?? DBNull.Value);
            return command;
        }

        public void Dispose()
        {
            // Disposing an uncommitted transaction rolls it back before the connection closes.
            transaction.Dispose();
            connection.Dispose();
        }
    }
}
