/*
 * Defines the transaction the storage code writes through, plus the values it passes in. These are
 * named query parameters, a description of a key and data table, and an id and bytes row for bulk
 * inserts. The SQLite implementation binds each parameter as "@" followed by its Name, and returns
 * database nulls as null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.Databases
{
    /// <summary>
    /// A write transaction on the storage database; disposing it without Commit rolls it back.
    /// </summary>
    public interface IDatabaseTransaction : IDisposable
    {
        void Commit();

        /// <summary>
        /// Returns the number of affected rows. SqliteSequence treats 0 as meaning no row matched.
        /// </summary>
        Task<int> ExecuteNonQueryAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken);

        Task<object> ExecuteScalarAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken);

        /// <summary>
        /// Each row is an array of its column values in select order.
        /// </summary>
        Task<IList<object[]>> QueryAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken);

        /// <summary>
        /// Writes each row's Id and Data into the table's key and data columns, one row at a time.
        /// </summary>
        Task InsertAsync(DbTable table, DbRow[] rows, CancellationToken cancellationToken);
    }

    public sealed class DbQueryParameter
    {
        public string Name { get; }
        public object Value { get; }

        private DbQueryParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// The name is given without "@"; the SQLite transaction adds the prefix when binding.
        /// </summary>
        public static DbQueryParameter Create(string name, object value) => new DbQueryParameter(name, value);
    }

    /// <summary>
    /// A table of id and content rows, such as a change log's content table.
    /// </summary>
    public sealed class DbTable
    {
        public string Name { get; }
        public string KeyColumn { get; }
        public string DataColumn { get; }

        /// <summary>
        /// These names are put into the SQL text as they are, not bound as parameters, so they must
        /// be valid SQL identifiers.
        /// </summary>
        public DbTable(string name, string keyColumn, string dataColumn)
        {
            Name = name;
            KeyColumn = keyColumn;
            DataColumn = dataColumn;
        }
    }

    public sealed class DbRow
    {
        public int Id { get; }
        public byte[] Data { get; }

        public DbRow(int id, byte[] data)
        {
            Id = id;
            Data = data;
        }
    }
}
