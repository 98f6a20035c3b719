/*
 * Stores objects as JSON text in one shared Document table, one row per (type name, id). Each
 * type's configuration decides the key, the unique key and where metadata goes. A write builds
 * metadata (key, new GUID timestamp, UTC time), applies it to the document, and stores the
 * document's JSON. A read rebuilds the metadata from the row and applies it again. Create takes a
 * missing key, or a zero auto-increment key, from a named sequence, while Update upserts by (Type,
 * Id). The overloads without a transaction each commit their own; those that take one leave the
 * commit to the caller.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Sqlite.Sequences;

namespace Shared.Storage.DocumentDb
{
    /// <summary>
    /// Stores objects as JSON documents, one row each in the Document table, keyed by type and id.
    /// </summary>
    public abstract class DocumentDatabase
    {
        /// <summary>
        /// Configurations are shared across threads and kept per CLR type for the life of this
        /// instance.
        /// </summary>
        private readonly ConcurrentDictionary<Type, DocumentConfiguration> configurations = new ConcurrentDictionary<Type, DocumentConfiguration>();

        public void Configure<T>(DocumentConfiguration<T> configuration)
        {
            configurations[typeof(T)] = configuration;
        }

        /// <summary>
        /// The first use of a type that was never configured stores a default configuration; a
        /// later Configure call overwrites it.
        /// </summary>
        protected DocumentConfiguration GetConfiguration<T>() => configurations.GetOrAdd(typeof(T), _ => DocumentConfiguration.Create<T>());

        public abstract Task<T> CreateAsync<T>(T document, CancellationToken cancellationToken);

        public abstract Task<T> UpdateAsync<T>(T document, CancellationToken cancellationToken);
    }

    public class SqlDocumentDatabase : DocumentDatabase
    {
        /// <summary>
        /// Type holds typeof(T).Name without a namespace, so types are told apart by their short
        /// name only.
        /// </summary>
        public const string CreateTableSql =
            "CREATE TABLE IF NOT EXISTS Document (RowId INTEGER PRIMARY KEY AUTOINCREMENT, Type TEXT NOT NULL, Id TEXT NOT NULL, UniqueKey TEXT, " +
            "Timestamp TEXT NOT NULL, UpdatedUtcTime TEXT NOT NULL, Data TEXT NOT NULL, UNIQUE(Type, Id), UNIQUE(Type, UniqueKey))";

        private readonly ISqlDatabase database;
        private readonly SqliteSequence sequence;

        public SqlDocumentDatabase(ISqlDatabase database, SqliteSequence sequence)
        {
            this.database = database;
            this.sequence = sequence;
        }

        /// <summary>
        /// Exposed so callers such as SettingsDatabase can open a transaction and pass it to the
        /// overloads that take one.
        /// </summary>
        public ISqlDatabase Database => database;

        public override Task<T> CreateAsync<T>(T document, CancellationToken cancellationToken) =>
            InTransactionAsync(transaction => CreateAsync(transaction, document, cancellationToken), cancellationToken);

        public override Task<T> UpdateAsync<T>(T document, CancellationToken cancellationToken) =>
            InTransactionAsync(transaction => UpdateAsync(transaction, document, cancellationToken), cancellationToken);

        public async Task<IEnumerable<T>> GetAsync<T>(IDatabaseTransaction transaction, DocumentQuery query, CancellationToken cancellationToken)
        {
            var configuration = GetConfiguration<T>();
            var parameters = new List<DbQueryParameter> { DbQueryParameter.Create("Type", typeof(T).Name) };
            var sql = "SELECT Id, Timestamp, UpdatedUtcTime, Data FROM Document WHERE Type=@Type";
            if (query.Ids != null)
            {
                // For Ids {"a","b"} this appends " AND Id IN (@Id0,@Id1)" and binds Id0="a" and
                // Id1="b".
                sql += " AND Id IN (" + string.Join(",", query.Ids.Select((id, i) => "@Id" + i)) + ")";
                parameters.AddRange(query.Ids.Select((id, i) => DbQueryParameter.Create("Id" + i, id)));
            }
            // RowId gives insertion order. The upsert in UpdateAsync updates the existing row in
            // place, so an updated document keeps its position.
            var rows = await transaction.QueryAsync(sql + " ORDER BY RowId", parameters.ToArray(), cancellationToken).ConfigureAwait(false);
            // The column indexes follow the SELECT list. ToList materialises every document before
            // the caller's transaction can be disposed.
            return rows.Select(row => (T)configuration.Apply(JsonConvert.DeserializeObject<T>((string)row[3]), new DocumentMetadata
            {
                PrimaryKey = ToKey(configuration, (string)row[0]),
                Timestamp = (string)row[1],
                UpdatedUtcTime = DateTime.Parse((string)row[2], null, System.Globalization.DateTimeStyles.RoundtripKind)
            })).ToList();
        }

        public async Task<T> CreateAsync<T>(IDatabaseTransaction transaction, T document, CancellationToken cancellationToken)
        {
            var configuration = GetConfiguration<T>();
            var key = configuration.GetPrimaryKey(document);
            // For an int Id of 0, the sequence "Document.Foo" yields 1, 2, and so on. A null key
            // is drawn the same way, and SetPrimaryKey converts it to the property's type.
            if (key == null || (configuration.AutoIncrement && Convert.ToInt64(key) == 0))
                key = await sequence.NextAsync(transaction, "Document." + typeof(T).Name, cancellationToken).ConfigureAwait(false);
            // A plain insert fails when the (Type, Id) or (Type, UniqueKey) pair already exists.
            return await WriteAsync(transaction, configuration, document, key, "INSERT INTO Document (Type, Id, UniqueKey, Timestamp, UpdatedUtcTime, Data) VALUES(@Type, @Id, @UniqueKey, @Timestamp, @UpdatedUtcTime, @Data)", cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Replaces the document with the same id, or adds it when there is none.
        /// </summary>
        public async Task<T> UpdateAsync<T>(IDatabaseTransaction transaction, T document, CancellationToken cancellationToken)
        {
            var configuration = GetConfiguration<T>();
            // Updates never draw a key; this throws when the type has no primary key property or
            // its value is null.
            var key = configuration.GetPrimaryKey(document) ?? throw new InvalidOperationException("A document without id cannot be updated: " + typeof(T).Name);
            // Only a clash on (Type, Id) becomes an update; a UniqueKey held by another id still
            // fails.
            return await WriteAsync(transaction, configuration, document, key, "INSERT INTO Document (Type, Id, UniqueKey, Timestamp, UpdatedUtcTime, Data) VALUES(@Type, @Id, @UniqueKey, @Timestamp, @UpdatedUtcTime, @Data) " +
                "ON CONFLICT(Type, Id) DO UPDATE SET UniqueKey=excluded.UniqueKey, Timestamp=excluded.Timestamp, UpdatedUtcTime=excluded.UpdatedUtcTime, Data=excluded.Data", cancellationToken).ConfigureAwait(false);
        }

        private async Task<T> WriteAsync<T>(IDatabaseTransaction transaction, DocumentConfiguration configuration, T document, object key, string sql, CancellationToken cancellationToken)
        {
            // The timestamp is a new 32-hex-digit GUID on every write, so it changes with each
            // save.
            var metadata = new DocumentMetadata { PrimaryKey = key, Timestamp = Guid.NewGuid().ToString("N"), UpdatedUtcTime = DateTime.UtcNow };
            // Apply runs before serialization, so the key, timestamp and time written into the
            // object end up in the stored JSON. With Map, the returned object is what gets stored.
            document = (T)configuration.Apply(document, metadata);
            await transaction.ExecuteNonQueryAsync(sql, new[]
            {
                DbQueryParameter.Create("Type", typeof(T).Name),
                DbQueryParameter.Create("Id", Convert.ToString(key, System.Globalization.CultureInfo.InvariantCulture)),
                DbQueryParameter.Create("UniqueKey", configuration.GetUniqueKey(document)),
                DbQueryParameter.Create("Timestamp", metadata.Timestamp),
                DbQueryParameter.Create("UpdatedUtcTime", metadata.UpdatedUtcTime.ToString("o")),
                DbQueryParameter.Create("Data", JsonConvert.SerializeObject(document))
            }, cancellationToken).ConfigureAwait(false);
            return document;
        }

        /// <summary>
        /// For an int? key, the underlying int type is used, so "12" becomes 12. String or missing
        /// key types return the text as it is.
        /// </summary>
        private static object ToKey(DocumentConfiguration configuration, string id) =>
            configuration.PrimaryKeyType == null || configuration.PrimaryKeyType == typeof(string) ? (object)id : Convert.ChangeType(id, Nullable.GetUnderlyingType(configuration.PrimaryKeyType) ?? configuration.PrimaryKeyType);

        private async Task<T> InTransactionAsync<T>(Func<IDatabaseTransaction, Task<T>> action, CancellationToken cancellationToken)
        {
            using (var transaction = await database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                // Commit runs only after the action succeeds; an exception disposes the
                // transaction uncommitted.
                var result = await action(transaction).ConfigureAwait(false);
                transaction.Commit();
                return result;
            }
        }
    }
}
