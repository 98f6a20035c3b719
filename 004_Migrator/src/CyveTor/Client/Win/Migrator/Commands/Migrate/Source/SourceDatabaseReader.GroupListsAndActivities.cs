/*
 * Reads group lists and activities for timelines from the source SQL Server Compact database as
 * lazily produced sequences. Both methods are iterators, so the connection opens on the first
 * MoveNext and stays open until the sequence ends or its enumerator is disposed. Cancellation is
 * checked before each query and before each yielded item.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Threading;
using Shared.Data.RelationalDatabase.Data.Executor;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Runs two queries on one connection: the first maps each group list to its timelines, and
        /// the second reads the group list rows and attaches that mapping.
        /// </summary>
        public IEnumerable<SourceGroupList> GetGroupListsOfTimelines(CancellationToken cancellationToken, params int[] timelineIds)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var query = $@"
SELECT Groups.GroupId,  Groups.TimelineId,  Groups.GroupListId

FROM Groups

INNER JOIN GroupLists ON Groups.GroupListId = GroupLists.GroupListId

WHERE Groups.TimelineId IN ({string.Join(",", timelineIds)})
";
            using (QueryScope.Begin("Reading group lists", null))
            using (var connection = this.OpenConnection(cancellationToken))
            {
                // Produces one timeline entry per group row, without removing duplicates. For
                // example, rows (G1,T1,L5), (G2,T2,L5) and (G3,T1,L7) give {5:[1,2], 7:[1]}, and
                // two groups of list 5 in T1 would give [1,1].
                var timelineIdsByGroupList = connection.Exec(query)
                    .Select(arg => new
                    {
                        GroupId = CId(arg[0]),
                        TimelineId = CId(arg[1]),
                        GroupListId = CId(arg[2])
                    })
                    .GroupBy(x => x.GroupListId)
                    .ToDictionary(x => x.Key, x => x.Select(y => y.TimelineId).ToArray());

                cancellationToken.ThrowIfCancellationRequested();

                query = $@"
SELECT	GroupLists.GroupListId,
		GroupLists.Name,
		GroupLists.SequenceCode,
        GroupListTypeCode
FROM	GroupLists
WHERE	GroupLists.GroupListId IN (SELECT Groups.GroupListId FROM Groups WHERE Groups.TimelineId IN ({string.Join(",", timelineIds)}))";

                // Selects the same group lists as the first query, so each id read here is
                // expected to be a key of timelineIdsByGroupList.
                foreach (var row in connection.Exec(query))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceGroupList(CId(row[0]), (bool)row[1], CNull(row[2]), timelineIdsByGroupList[CId(row[0])]);
                }

            }
        }

        public IEnumerable<SourceActivity> GetActivities(CancellationToken cancellationToken, int timelineId)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var query = $@"
SELECT	Activities.ActivityId,
		ActivityNames.Name,
		Groups.GroupId,
        Activities.TimelineId,
        Activities.StartTimeBookmarkId,
        Activities.EndTimeBookmarkId,
        Activities.MergeTypeCode,
		StartTimeBookmarks.Utc,
        StartTimeBookmarks.Offset,
		EndTimeBookmarks.Utc,
        EndTimeBookmarks.Offset,
        Activities.ExpirationDate
FROM	Activities
		INNER JOIN ActivityNames		ON Activities.ActivityNameId	 = ActivityNames.ActivityNameId
		INNER JOIN Groups				ON Activities.GroupId			 = Groups.GroupId
		INNER JOIN TimeBookmarks		StartTimeBookmarks	ON Activities.StartTimeBookmarkId = StartTimeBookmarks.TimeBookmarkId
		INNER JOIN TimeBookmarks		EndTimeBookmarks	ON Activities.EndTimeBookmarkId	 = EndTimeBookmarks.TimeBookmarkId
WHERE	Activities.TimelineId = :timelineId
ORDER BY EndTimeBookmarks.Utc";

            using (SqlCeConnection connection = this.OpenConnection(cancellationToken))
            {
                // The scope is opened manually rather than with a using block so that it can be
                // closed as soon as the first row arrives and does not span the caller's
                // processing of the yielded items.
                IDisposable scope = QueryScope.Begin("Reading activities", null);
                try
                {
                    using (var activitiesEnumerator = connection.Exec(query, new KeyValuePair<string, object>("timelineId", timelineId)).GetEnumerator())
                    {
                        while (activitiesEnumerator.MoveNext())
                        {
                            var row = activitiesEnumerator.Current;

                            // Ends the scope on the first row. Later rows find it already null.
                            scope?.Dispose();
                            scope = null;

                            cancellationToken.ThrowIfCancellationRequested();

                            // Columns 7–10 are the start and end bookmark Utc/Offset pairs,
                            // combined into DateTimeOffset values.
                            yield return new SourceActivity(CId(row[0]), CStrOrNull(row[1]), CNull(row[2]), CNull(row[3]),
                                CDateTimeOffset(CLong(row[7]), CLong(row[8])), CDateTimeOffset(CLong(row[9]), CLong(row[10])), CStrOrNull(row[11]));
                        }
                    }
                }
                finally
                {
                    // Closes the scope when no row was returned or the enumeration stopped early.
                    scope?.Dispose();
                }
            }
        }
    }
}
