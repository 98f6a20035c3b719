/*
 * Stores RecentSearches documents in a document database. The constructor registers a
 * configuration for the RecentSearches type, and SaveAsync then creates each set it is passed as a
 * document.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch
{
    public class RecentSearchesDatabase
    {
        private readonly global::Shared.Storage.DocumentDb.DocumentDatabase _documentDatabase;
        public RecentSearchesDatabase(global::Shared.Storage.DocumentDb.DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
            _documentDatabase.Configure<RecentSearches>(global::Shared.Storage.DocumentDb.DocumentConfiguration.Create<RecentSearches>());
        }

        public async System.Threading.Tasks.Task SaveAsync(RecentSearches recentSearches, System.Threading.CancellationToken cancellationToken)
        {
            // Calls CreateAsync rather than an update. ConfigureAwait(false) lets the continuation
            // run off the caller's context.
            await _documentDatabase.CreateAsync<RecentSearches>(recentSearches, cancellationToken).ConfigureAwait(false);
        }
    }
}
