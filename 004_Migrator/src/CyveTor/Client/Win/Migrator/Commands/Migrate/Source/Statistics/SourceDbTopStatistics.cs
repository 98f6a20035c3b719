/*
 * A top statistics row from the source database: daily, weekly, monthly and yearly stats as text,
 * a latest-available value, a name, a date range and a duration.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public class SourceDbTopStatistics
    {
        public int Id { get; set; }
        public int Type { get; set; }
        public string DailyStats { get; set; }
        public string YearStats { get; set; }
        public string MonthlyStats { get; set; }
        public string WeeklyStats { get; set; }
        public string LatestAvailable { get; set; }
        public string Name { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public long DurationInSec { get; set; }
    }
}
