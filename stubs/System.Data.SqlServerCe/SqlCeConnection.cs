// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which runs on Windows only: the Migrator's
// source database (.sdf) is opened as a SQLite file through Mono.Data.Sqlite. Connection-string keys
// that only SQL CE knows are dropped, and the SQL that SQLite lacks is translated (see SqlCeCommand).
using System.Data;
using System.Data.Common;
using System.Linq;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        /// <summary>
        /// The password is dropped, not used to open the file, unlike SQL Server Compact, which
        /// needs it to open an encrypted database.
        /// </summary>
        private static readonly string[] CeOnlyKeys = { "max buffer size", "password" };

        private readonly SqliteConnection inner = new SqliteConnection();
        private string connectionString;

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        internal SqliteConnection Inner => inner;

        public override string ConnectionString
        {
            get => connectionString;
            set
            {
                connectionString = value;
                var builder = new DbConnectionStringBuilder { ConnectionString = value };
                foreach (var key in builder.Keys.Cast<string>().ToList())
                {
                    if (CeOnlyKeys.Contains(key.ToLowerInvariant()))
                        builder.Remove(key);
                }
                builder["FailIfMissing"] = "True";
                inner.ConnectionString = builder.ConnectionString;
            }
        }

        public override string Database => inner.Database;
        public override string DataSource => inner.DataSource;
        /// <summary>
        /// Gives SQLite's version string, not the SQL Server Compact version the real connection
        /// reports.
        /// </summary>
        public override string ServerVersion => inner.ServerVersion;
        public override ConnectionState State => inner.State;

        public override void ChangeDatabase(string databaseName) => inner.ChangeDatabase(databaseName);
        public override void Close() => inner.Close();
        public override void Open() => inner.Open();

        public new SqlCeCommand CreateCommand() => new SqlCeCommand { Connection = this };

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => inner.BeginTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => CreateCommand();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
