// Stand-in for SQL Server Compact's command (see SqlCeConnection.cs): runs the given SQL on SQLite,
// translating `TOP (n)` to `LIMIT n`, dropping table hints `WITH(NOLOCK)` and the `[dbo].` prefix.
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : DbCommand
    {
        private static readonly Regex Top = new Regex(@"^(\s*SELECT\s+)TOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);
        private static readonly Regex NoLock = new Regex(@"\s*WITH\s*\(\s*NOLOCK\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex Dbo = new Regex(@"(\[dbo\]|\bdbo)\.", RegexOptions.IgnoreCase);

        private readonly SqliteCommand inner = new SqliteCommand();
        private SqlCeConnection connection;
        private string commandText;

        /// <summary>
        /// Only a TOP that opens the text is rewritten, as a LIMIT at the end: SELECT TOP (5) Name
        /// FROM [dbo].T WITH(NOLOCK); becomes SELECT  Name FROM T LIMIT 5, while a TOP inside a
        /// subquery is left, which SQL Server Compact accepts but SQLite fails on.
        /// </summary>
        private static string Translate(string sql)
        {
            var text = Dbo.Replace(NoLock.Replace(sql, string.Empty), string.Empty);
            var top = Top.Match(text);
            if (top.Success)
                text = text.Substring(0, top.Index) + top.Groups[1].Value + text.Substring(top.Index + top.Length).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[2].Value;
            return text;
        }

        public override string CommandText
        {
            get => commandText;
            set
            {
                commandText = value;
                inner.CommandText = value == null ? null : Translate(value);
            }
        }

        public override int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
        public override CommandType CommandType { get => inner.CommandType; set => inner.CommandType = value; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get => inner.UpdatedRowSource; set => inner.UpdatedRowSource = value; }

        public new SqlCeConnection Connection
        {
            get => connection;
            set
            {
                connection = value;
                inner.Connection = value?.Inner;
            }
        }

        protected override DbConnection DbConnection { get => Connection; set => Connection = (SqlCeConnection)value; }
        protected override DbParameterCollection DbParameterCollection => inner.Parameters;
        protected override DbTransaction DbTransaction { get => inner.Transaction; set => inner.Transaction = (SqliteTransaction)value; }

        public override void Cancel() => inner.Cancel();
        public override int ExecuteNonQuery() => inner.ExecuteNonQuery();
        public override object ExecuteScalar() => inner.ExecuteScalar();
        public override void Prepare() => inner.Prepare();

        protected override DbParameter CreateDbParameter() => inner.CreateParameter();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => inner.ExecuteReader(behavior);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
