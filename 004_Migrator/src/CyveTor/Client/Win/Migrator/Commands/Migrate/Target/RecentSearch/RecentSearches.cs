/*
 * Wraps an array of RecentSearch entries so that RecentSearchesDatabase can store the whole set as
 * one document.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch
{
    public class RecentSearches
    {
        private RecentSearch[] searches;
        public RecentSearch[] Searches
        {
            get
            {
                return searches;
            }

            set
            {
                searches = value;
            }
        }

        /// <summary>
        /// Keeps the array reference it is given, and accepts a null or empty array.
        /// </summary>
        public RecentSearches(RecentSearch[] searches)
        {
            Searches = searches;
        }
    }
}
