/*
 * Creates tag source instance documents in the document database it is given. SaveAsync passes the
 * created document back, with the Id the store assigned, so the caller can map old ids to new
 * ones.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public class TagSourceInstanceDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public TagSourceInstanceDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
        }

        /// <summary>
        /// Returns the document with the id the store gave it.
        /// </summary>
        public Task<TagSourceInstanceDocument> SaveAsync(TagSourceInstanceDocument document, CancellationToken cancellationToken) =>
            documentDatabase.CreateAsync(document, cancellationToken);
    }
}
