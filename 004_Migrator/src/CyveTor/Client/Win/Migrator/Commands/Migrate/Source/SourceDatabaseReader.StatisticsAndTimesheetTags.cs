/*
 * Reads rows from the source client database's statistics table and timesheet-tag tables and
 * yields them as source objects. Each method is a lazy iterator that opens its own connection
 * inside a profiling scope only once enumeration begins, and disposes it when enumeration ends or
 * the enumerator is disposed. Cancellation is checked before the query runs and again before each
 * row.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets.Tags;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceDbStatistics> ReadDbStatistics(CancellationToken cancellationToken)
        {
            const string sql = @"
SELECT clientId, endTime, idleState, screenshotPiece_ScreenshotId, sessionStarted, startTime, tagId, totalDuration
FROM tblStatistics 
";

            using (ProfileScope.Begin(nameof(ReadDbStatistics), null))
            using (var connection = GetOpenedSourceClientDbConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Columns are read by position, so the indexes below must follow the SELECT list
                // order: for example, index 3 is screenshotPiece_ScreenshotId and index 6 is
                // tagId.
                foreach (var row in connection.ExecuteReader(sql))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    yield return new SourceDbStatistics {
                        ClientId = row[0].ToInt32(),
                        ScreenshotId = row[3].ToNullableInt32(),
                        TagId = row[6].ToInt32(),
                        TotalDuration = row[7].ToLong(),
                        EndTime = row[1].ToNullableInt32(),
                        IdleState = row[2].ToInt32(),
                        StartTime = row[5].ToDateTime(),
                    };
                }
            }
        }

        public IEnumerable<SourceDbStatisticsGroup> ReadTimeSheetsTags(CancellationToken cancellationToken)
        {
            // The inner joins drop timesheets that have no tags, and they yield one row per
            // timesheet-tag pair, so a timesheet with two tags produces two items with the same
            // Id.
            const string sql = @"
SELECT TimeSheetId, tag.Tag
FROM tblTimeSheet as ts
INNER JOIN tblTimeSheetTags as tt ON ts.TimeSheetId=tt.TimeSheetTagsTimesheetId
INNER JOIN tblTag as tag ON tt.TimeSheetTagsTagId=tag.TagId
";
            using (ProfileScope.Begin(nameof(ReadTimeSheetsTags), null))
            using (var connection = GetOpenedSourceClientDbConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                foreach (var row in connection.ExecuteReader(sql))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Id holds the TimeSheetId and Name holds the tag text.
                    yield return new SourceDbStatisticsGroup {
                        Id = row[0].ToLong(),
                        Name = row[1].ToStringOrNull(),
                    };
                }
            }
        }
    }
}
