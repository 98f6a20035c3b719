using System;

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
        public int ClientId { get; set; }
        public int? ScreenshotId { get; set; }
        public int TagId { get; set; }
        public int GroupId { get; set; }
        public DateTime StartTime { get; set; }
        public int IdleState { get; set; }
        public int SessionId { get; set; }
        public DateTime EndTime { get; set; }
    }
}
