/*
 * Opens the source database and converts its raw column values. Connection openers inside the
 * reader, and static ones outside it, all end in one OpenConnection call, so every caller gets a
 * connection the same way. Every value conversion goes through the shared To<T> extension. Query
 * helpers run SQL through DbConnectionExtensions.ExecuteReader and turn each DbRecord into its
 * Values array. The JSON settings classes all return one shared serializer settings instance.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.Database;
using Oblatix.CyveTor.Shared.Extensions;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// The other names under which the reader parts open the source database and convert its values.
    /// </summary>
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Internal rather than private, so that SourceSQLHelper and ConnectionOpener, which sit
        /// outside the class, can reach OpenConnection.
        /// </summary>
        internal SqlCeConnection Open(CancellationToken cancellationToken) => OpenConnection(cancellationToken);

        /// <summary>
        /// Returns the reader itself, so code written against these names runs on this same
        /// instance.
        /// </summary>
        private SourceDatabaseReader MigratorCommon => this;

        private SourceDatabaseReader SourceTimelinesConnection => this;

        /// <summary>
        /// Each of these openers returns whatever OpenConnection returns for the token, with no
        /// other work.
        /// </summary>
        private SqlCeConnection GetConnection(CancellationToken cancellationToken) => OpenConnection(cancellationToken);

        private SqlCeConnection OpenSqlConnection(CancellationToken cancellationToken) => OpenConnection(cancellationToken);

        private SqlCeConnection GetOpenedSourceClientDbConnection(CancellationToken cancellationToken) => OpenConnection(cancellationToken);

        /// <summary>
        /// Each converter hands the raw column value to To&lt;T&gt;; the target type decides the
        /// result, such as int? for a nullable column.
        /// </summary>
        private static string FromDbNullableString(object value) => value.To<string>();

        private static int CId(object value) => value.To<int>();

        private static long CLong(object value) => value.To<long>();

        private static string CStrOrNull(object value) => value.To<string>();

        private static int? CNull(object value) => value.To<int?>();

        /// <summary>
        /// Reads utcTicks as a UTC time and shows it at the given offset, keeping the same instant.
        /// For example, noon UTC with offsetTicks equal to TimeSpan.FromHours(2).Ticks gives 14:00
        /// +02:00.
        /// </summary>
        private static DateTimeOffset CDateTimeOffset(long utcTicks, long offsetTicks) =>
            new DateTimeOffset(new DateTime(utcTicks, DateTimeKind.Utc)).ToOffset(TimeSpan.FromTicks(offsetTicks));
    }

    public static class SourceSQLHelper
    {
        public static SqlCeConnection OpenSqlCeConnection(SourceDatabaseReader reader, CancellationToken cancellationToken) => reader.Open(cancellationToken);

        public static int ToInt32(object value) => value.To<int>();

        public static string ToStr(object value) => value.To<string>();

        /// <summary>
        /// The Select is lazy. No row is turned into its Values array until the caller enumerates
        /// the result.
        /// </summary>
        public static IEnumerable<object[]> ExecuteQuery(this SqlCeConnection connection, string sql, KeyValuePair<string, object>[] parameters) =>
            connection.ExecuteReader(sql, parameters).Select(record => record.Values);

        public static IEnumerable<DbRecord> ExecuteReader(this SqlCeConnection connection, string sql, params KeyValuePair<string, object>[] parameters) =>
            DbConnectionExtensions.ExecuteReader(connection, sql, parameters);

        /// <summary>
        /// Runs the SQL with no parameters; Query and the CommandFactory methods do the same thing.
        /// </summary>
        public static IEnumerable<object[]> EnumerateSql(this SqlCeConnection connection, string sql) => connection.ExecuteQuery(sql, null);

        public static IEnumerable<object[]> Query(this SqlCeConnection connection, string sql) => connection.ExecuteQuery(sql, null);

    }

    public static class SourceValueExtensions
    {
        /// <summary>
        /// Doubles each single quote and wraps the text in quotes. For example, it's becomes
        /// 'it''s'. A null string throws, because Replace is called on it.
        /// </summary>
        public static string QuotedForSql(this string value) => "'" + value.Replace("'", "''") + "'";

        public static int ToInt32(this object value) => value.To<int>();

        public static int? ToNullableInt32(this object value) => value.To<int?>();

        public static long ToLong(this object value) => value.To<long>();

        public static DateTime ToDateTime(this object value) => value.To<DateTime>();

        public static string ToStringOrNull(this object value) => value.To<string>();

        /// <summary>
        /// Throws when To&lt;string&gt; gives null, so the caller never gets a missing value back.
        /// </summary>
        public static string ToStringOrThrow(this object value) => value.To<string>() ?? throw new InvalidOperationException("A value was expected.");

        /// <summary>
        /// Checks for null before converting, so a missing column throws instead of becoming a
        /// default number.
        /// </summary>
        public static long ToLongOrThrow(this object value) => value == null ? throw new InvalidOperationException("A value was expected.") : value.To<long>();

        /// <summary>
        /// A value that is already a Guid is returned as it is. Any other value must be non-null
        /// text that Guid.Parse accepts, or the call throws.
        /// </summary>
        public static Guid ToGuidOrThrow(this object value) => value is Guid guid ? guid : Guid.Parse(value.ToStringOrThrow());
    }

    public static class CommandFactory
    {
        public static IEnumerable<object[]> Query(SqlCeConnection connection, string sql) => connection.ExecuteQuery(sql, null);

        public static IEnumerable<object[]> ExecuteRows(SqlCeConnection connection, string sql) => connection.ExecuteQuery(sql, null);

        public static IEnumerable<object[]> ReadRecords(SqlCeConnection connection, string sql, KeyValuePair<string, object>[] parameters) => connection.ExecuteQuery(sql, parameters);
    }

    public static class ColumnReader
    {
        public static long ReadInt64(object value) => value.To<long>();
    }

    /// <summary>
    /// The JSON settings of the stored source documents.
    /// </summary>
    public static class JsonSettings
    {
        /// <summary>
        /// With MissingMemberHandling.Ignore, JSON properties that have no matching member are
        /// skipped instead of failing the read. Every member below returns this same instance, so a
        /// change to it reaches every caller.
        /// </summary>
        public static readonly JsonSerializerSettings Default = new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Ignore };

        public static JsonSerializerSettings Common => Default;

        public static JsonSerializerSettings GetSettings() => Default;
    }

    public static class JsonSettingsProvider
    {
        /// <summary>
        /// The same instance as JsonSettings.Default, not a copy.
        /// </summary>
        public static JsonSerializerSettings Settings => JsonSettings.Default;

        public static JsonSerializerSettings GetSettings() => JsonSettings.Default;
    }
}

namespace Shared
{
    public static class ConnectionOpener
    {
        /// <summary>
        /// Opens the connection through the reader's internal Open method, the same path
        /// SourceSQLHelper.OpenSqlCeConnection takes.
        /// </summary>
        public static SqlCeConnection Open(CyveTor.Client.Win.Migrator.Commands.Migrate.Source.SourceDatabaseReader reader, CancellationToken cancellationToken) => reader.Open(cancellationToken);

        public static T As<T>(this object value) => value.To<T>();
    }
}

namespace Shared.Data.RelationalDatabase.Data.Executor
{
    public static class QueryScope
    {
        /// <summary>
        /// Returns the disposable that Log.ProfileBlock gives for this name and these properties.
        /// </summary>
        public static IDisposable Begin(string name, object properties) => Oblatix.CyveTor.Shared.Logging.Log.ProfileBlock(name, properties);

        /// <summary>
        /// Passes the call to SourceSQLHelper.ExecuteQuery, so it gives the same lazy object-array
        /// rows.
        /// </summary>
        public static IEnumerable<object[]> Exec(this SqlCeConnection connection, string sql, params KeyValuePair<string, object>[] parameters) =>
            CyveTor.Client.Win.Migrator.Commands.Migrate.Source.SourceSQLHelper.ExecuteQuery(connection, sql, parameters);
    }
}
