// Stand-in for SQL Server Compact's engine (see SqlCeConnection.cs): Verify runs SQLite's integrity check.
using System;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeEngine : IDisposable
    {
        private readonly string connectionString;

        public SqlCeEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public bool Verify()
        {
            using (var connection = new SqlCeConnection(connectionString))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = "PRAGMA integrity_check";
                return string.Equals(Convert.ToString(command.ExecuteScalar()), "ok", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Frees nothing here, unlike SQL Server Compact's engine, which releases its resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
