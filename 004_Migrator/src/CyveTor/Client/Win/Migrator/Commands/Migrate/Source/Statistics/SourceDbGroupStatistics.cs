namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// Mutable group statistics row with public setters so it can be filled in when read.
    /// </summary>
    public class SourceDbGroupStatistics
    {
        private int groupStatisticsId;

        /// <summary>
        /// The leading @ lets the C# keyword operator serve as a field name.
        /// </summary>
        private string @operator;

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
