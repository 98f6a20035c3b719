/*
 * Reads statistics rows from a SQL Server Compact source database and streams them as source-side
 * objects. Each method is a lazy iterator that opens its own connection, runs one query and maps
 * each row by column position. Cancellation is checked once the connection is open and again
 * before each row is yielded.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using Shared;
using Shared.Storage;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceDbGroupStatistics> SelectGroupStatistics(CancellationToken ct)
        {
            // The profiling scope and connection open on the first MoveNext, not at call time.
            // They close when enumeration ends or the enumerator is disposed early.
            using (ProfileScope.BeginScope(ResourceLoader.LookupString(22622), null))
            using (var connection = ConnectionOpener.Open(this, ct))
            {
                ct.ThrowIfCancellationRequested();

                // Because select * returns columns in table order, index 0 must be Key and index 1
                // TagGroupIds.
                var sql = @"
select * from GroupStatistics
order by [Key]
";

                foreach (var row in CommandFactory.Query(connection, sql))
                {
                    // A cancellation throws between rows, and the using blocks still close the
                    // connection.
                    ct.ThrowIfCancellationRequested();

                    yield return new SourceDbGroupStatistics
                    {
                        Key = row[0].As<string>(),
                        TagGroupIds = row[1].As<string>(),
                    };
                }
            }
        }

        public IEnumerable<SourceDbTopStatistics> SelectTopStatistics(CancellationToken ct)
        {
            using (ProfileScope.BeginScope(ResourceLoader.LookupString(22622), null))
            using (var connection = ConnectionOpener.Open(this, ct))
            {
                ct.ThrowIfCancellationRequested();

                // The inner join drops any TopStatistics row without a matching group key. Rows
                // come back in Id order.
                var sql = @"
select Name, DateFrom, DateTo, DurationInSec, Type, TagGroupId, LimitByTagId
from TopStatistics ts inner join GroupStatistics gs on gs.[Key] = ts.GroupStatisticsKey
order by ts.Id
";

                foreach (var row in CommandFactory.Query(connection, sql))
                {
                    ct.ThrowIfCancellationRequested();

                    yield return new SourceDbTopStatistics
                    {
                        Name =  row[0].As<string>(),
                        DateFrom = row[1].As<DateTime>(),
                        DateTo = row[2].As<DateTime>(),
                        DurationInSec = row[3].As<long>(),
                    };
                }
            }
        }

        public IEnumerable<SourceDbGroupStatisticsGroup> SelectGroupStatisticsGroups(CancellationToken ct)
        {
            using (ProfileScope.BeginScope(ResourceLoader.LookupString(23401), null))
            using (var connection = ConnectionOpener.Open(this, ct))
            {
                ct.ThrowIfCancellationRequested();

                // The query text comes from the resource table, so the four positional reads below
                // must match its column order.
                var sql = ResourceLoader.LookupString(23351);

                foreach (var row in CommandFactory.Query(connection, sql))
                {
                    ct.ThrowIfCancellationRequested();

                    yield return new SourceDbGroupStatisticsGroup
                    {
                        Key = row[0].As<string>(),
                        Name = row[1].As<string>(),
                        DateFrom = row[2].As<DateTime>(),
                        DateTo = row[3].As<DateTime>(),
                    };
                }
            }
        }
    }
}
