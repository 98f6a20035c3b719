/*
 * A statistics group row from the source database: its id, name, key, date range, and the Groups
 * text.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public class SourceDbGroupStatisticsGroup
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Groups { get; set; }
        public string Key { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
    }
}
