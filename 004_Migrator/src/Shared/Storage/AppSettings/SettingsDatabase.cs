/*
 * Reads the one stored settings document, lays each key of the given settings over the stored
 * values, and writes the merged result back as an upsert, all inside one transaction. The public
 * SaveAsync opens and commits its own transaction. The internal static overload works inside a
 * transaction the caller holds, so a settings save can be committed together with other writes.
 * Keys that are not in the given settings keep their stored values.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.AppSettings
{
    /// <summary>
    /// Keeps the dynamic settings in one document; a save sets the given keys over those already stored.
    /// </summary>
    public class SettingsDatabase
    {
        private readonly SqlDocumentDatabase documentDatabase;

        public SettingsDatabase(SqlDocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
        }

        public async Task SaveAsync(DynamicSettings settings, CancellationToken cancellationToken)
        {
            using (var transaction = await documentDatabase.Database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false))
            {
                // Only runs Commit once the read, merge and write have all finished; an exception
                // skips it, and the transaction is disposed uncommitted.
                await SaveAsync(documentDatabase, transaction, settings, cancellationToken).ConfigureAwait(false);
                transaction.Commit();
            }
        }

        internal static async Task SaveAsync(SqlDocumentDatabase documentDatabase, IDatabaseTransaction transaction, DynamicSettings settings, CancellationToken cancellationToken)
        {
            var stored = await GetAsync(documentDatabase, transaction, cancellationToken).ConfigureAwait(false);
            // A null settings argument is treated as empty, so the stored values are written back
            // unchanged with a new timestamp. The result of each Set is kept as the new stored
            // value.
            foreach (var pair in settings ?? new DynamicSettings())
                stored = stored.Set(pair.Key, pair.Value);
            // The fixed Id makes the write an upsert on (SettingsDocument, "Settings"), so there
            // is only ever one settings row.
            await documentDatabase.UpdateAsync(transaction, new SettingsDocument { Id = SettingsDocument.SingleId, Settings = stored }, cancellationToken).ConfigureAwait(false);
        }

        private static async Task<DynamicSettings> GetAsync(SqlDocumentDatabase documentDatabase, IDatabaseTransaction transaction, CancellationToken cancellationToken)
        {
            var documents = await documentDatabase.GetAsync<SettingsDocument>(transaction, DocumentQuery.All.WithIds(SettingsDocument.SingleId), cancellationToken).ConfigureAwait(false);
            // Falls back to empty settings when no row exists yet or the stored document has no
            // Settings.
            return documents.FirstOrDefault()?.Settings ?? new DynamicSettings();
        }
    }

    public class SettingsDocument
    {
        public const string SingleId = "Settings";

        public string Id { get; set; }

        public DynamicSettings Settings { get; set; }
    }
}
