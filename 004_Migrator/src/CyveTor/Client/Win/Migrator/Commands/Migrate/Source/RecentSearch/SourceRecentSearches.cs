namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch
{
    /// <summary>
    /// The 'CyveTor'/'RecentSearches' option value; each search names the source timeline it ran against.
    /// </summary>
    public class SourceRecentSearches
    {
        public SourceRecentSearch[] Searches { get; set; }
    }

    public class SourceRecentSearch
    {
        public string SearchText { get; set; }
        public int TimelineId { get; set; }
    }
}
