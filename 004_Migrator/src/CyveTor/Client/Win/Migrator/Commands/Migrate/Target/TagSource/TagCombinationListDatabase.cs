/*
 * Stores each tag combination list as a new document in the document database it is given, with no
 * other processing or checks.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public class TagCombinationListDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public TagCombinationListDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
        }

        public Task SaveAsync(TagCombinationListDto combinationList, CancellationToken cancellationToken) =>
            documentDatabase.CreateAsync(combinationList, cancellationToken);
    }
}
