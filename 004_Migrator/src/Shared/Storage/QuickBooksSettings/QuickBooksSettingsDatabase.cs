/*
 * Saves QuickBooks settings through CreateAsync, each call in its own transaction.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.QuickBooksSettings
{
    public class QuickBooksSettingsDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public QuickBooksSettingsDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
        }

        /// <summary>
        /// QuickBooksSettings has no Id property, so under the default configuration each save
        /// takes a new id from the sequence and adds a row.
        /// </summary>
        public Task SaveAsync(QuickBooksSettings settings, CancellationToken cancellationToken) =>
            documentDatabase.CreateAsync(settings, cancellationToken);
    }
}
