namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// A statistics group row; Groups holds the group's statistics as JSON.
    /// </summary>
    public class SourceDbStatisticsGroup
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Groups { get; set; }
    }
}
