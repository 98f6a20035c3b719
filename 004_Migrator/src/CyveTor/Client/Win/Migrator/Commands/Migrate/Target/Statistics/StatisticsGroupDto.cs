/*
 * Immutable statistics group that StatisticsDatabase stores as one document, with its statistics
 * embedded in it. New groups come from the short constructor, which leaves the id at zero, so
 * SaveAsync creates them. The database mapping fills in the id, timestamp and update time through
 * SetMetadata. Changes go through Update, which keeps that metadata, so a later save takes the
 * update path.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Shared.Storage.DocumentDb;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsGroupDto
    {
        public int StatisticsGroupId { get; }
        public string Name { get;}
        public int DisplayOrder { get; }
        public int StatisticsGroupType { get; }
        public int? ChartType { get; }
        public int? GroupBy { get; }
        public string Timestamp { get; }
        public DateTime UpdatedUtcTime { get; }
        public IReadOnlyList<StatisticsDto> Statistics { get; }
        
        [JsonConstructor]
        public StatisticsGroupDto(
            int statisticsGroupId,
            string name,
            int statisticsGroupType,
            int displayOrder,
            int? chartType,
            int? groupBy,
            string timestamp,
            DateTime updatedUtcTime,
            IReadOnlyList<StatisticsDto> statistics)
        {
            StatisticsGroupId = statisticsGroupId;
            Name = name;
            StatisticsGroupType = statisticsGroupType;
            DisplayOrder = displayOrder;
            ChartType = chartType;
            GroupBy = groupBy;
            Timestamp = timestamp;
            UpdatedUtcTime = updatedUtcTime;
            Statistics = statistics;
        }
        
        /// <summary>
        /// Leaves StatisticsGroupId at 0, Timestamp null and UpdatedUtcTime at DateTime.MinValue;
        /// the zero id is what makes SaveAsync call CreateAsync.
        /// </summary>
        public StatisticsGroupDto(
            string name,
            int statisticsGroupType,
            int displayOrder,
            int? chartType,
            int? groupBy,
            IReadOnlyList<StatisticsDto> statistics)
        {
            Name = name;
            StatisticsGroupType = statisticsGroupType;
            DisplayOrder = displayOrder;
            ChartType = chartType;
            GroupBy = groupBy;
            Statistics = statistics;
        }


        /// <summary>
        /// Returns a copy with the new content but the same id, Timestamp and UpdatedUtcTime; the
        /// current instance is left unchanged.
        /// </summary>
        public StatisticsGroupDto Update(
            string name,
            int statisticsGroupType,
            int displayOrder,
            int? chartType,
            int? groupBy,
            IReadOnlyList<StatisticsDto> statistics
        )
        {
            return new StatisticsGroupDto(
                StatisticsGroupId,
                name,
                statisticsGroupType,
                displayOrder,
                chartType,
                groupBy,
                Timestamp,
                UpdatedUtcTime,
                statistics);
        }
        
        /// <summary>
        /// The database mapping calls this with the record's primary key converted to int, plus its
        /// timestamp and update time. It returns a copy carrying those values, and the instance it
        /// is called on keeps its old ones.
        /// </summary>
        public StatisticsGroupDto SetMetadata(int statisticsGroupId, string timestamp, DateTime updatedUtcTime)
        {
                return new StatisticsGroupDto(
                    statisticsGroupId,
                    Name,
                    StatisticsGroupType,
                    DisplayOrder,
                    ChartType,
                    GroupBy,
                    timestamp,
                    updatedUtcTime,
                    Statistics);
        }
    }
}
