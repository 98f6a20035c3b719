/*
 * A statistics row from the source database, with the daily, weekly, monthly and yearly stats as
 * text, links to a client, tag and screenshot, a total duration and times.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public class SourceDbStatistics
    {
        public int Id { get; set; }
        public int Type { get; set; }
        public string DailyStats { get; set; }
        public string YearStats { get; set; }
        public string MonthStats { get; set; }
        public string WeekStats { get; set; }
        public int ClientId { get; set; }
        public int? ScreenshotId { get; set; }
        public int TagId { get; set; }
        public long TotalDuration { get; set; }
        /// <summary>
        /// Null when the row holds no end time; ScreenshotId may likewise be null.
        /// </summary>
        public int? EndTime { get; set; }
        public int IdleState { get; set; }
        public DateTime StartTime { get; set; }
    }
}
