/*
 * Holds one recent search as two strings, the search text and a timeline key. Both are set by the
 * constructor and can be replaced later through their properties.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch
{
    public class RecentSearch
    {
        private string searchText;
        private string timelineKey;
        public string SearchText
        {
            get
            {
                return searchText;
            }

            set
            {
                searchText = value;
            }
        }

        public string TimelineKey
        {
            get
            {
                return timelineKey;
            }

            set
            {
                timelineKey = value;
            }
        }

        /// <summary>
        /// The constructor assigns through the properties without any checks, so a null value is
        /// stored as is.
        /// </summary>
        public RecentSearch(string searchText, string timelineKey)
        {
            SearchText = searchText;
            TimelineKey = timelineKey;
        }
    }
}
