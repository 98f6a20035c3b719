/*
 * Immutable pair of a grouping key and its integer report group type, held in
 * StatisticsDto.GroupKeys.
 */
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsGroupKeyDto
    {
        public string Key { get; }
        public int ReportGroupType { get; }

        public StatisticsGroupKeyDto(string key, int reportGroupType)
        {
            Key = key;
            ReportGroupType = reportGroupType;
        }
    }
}
