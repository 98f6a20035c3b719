/*
 * Mutable data bag for a group statistics row. It holds an id, daily, year, month and week
 * statistics as strings, a key, tag group ids as a single string, a separate GroupStatisticsId and
 * an operator.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public class SourceDbGroupStatistics
    {
        /// <summary>
        /// Id and GroupStatisticsId are independent: setting one does not change the other, and
        /// both start at 0.
        /// </summary>
        private int groupStatisticsId;

        private string @operator;

        public int Id { get; set; }
        public string DailyStats { get; set; }
        public string YearStats { get; set; }
        public string MonthStats { get; set; }
        public string WeekStats { get; set; }
        public string Key { get; set; }
        public string TagGroupIds { get; set; }

        public int GroupStatisticsId
        {
            get
            {
                return groupStatisticsId;
            }
            set
            {
                groupStatisticsId = value;
            }
        }

        public string Operator
        {
            get
            {
                return @operator;
            }
            set
            {
                @operator = value;
            }
        }
    }
}
