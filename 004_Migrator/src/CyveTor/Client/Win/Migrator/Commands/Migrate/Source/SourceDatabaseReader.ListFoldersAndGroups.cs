/*
 * Reads folder and group rows from the source database, looked up by name or by numeric group id,
 * and streams each row as a SourceFolder or SourceGroup. Each method builds a SELECT whose IN list
 * comes from its array argument, opens its own connection and yields one object per record as the
 * caller enumerates. Because these are iterators, the timing log, the connection and the first
 * cancellation check start only when enumeration begins, and they are released when enumeration
 * ends or the enumerator is disposed.
 */
using JetBrains.Annotations;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Commands;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using System.Threading;
using static Oblatix.CyveTor.Shared.ElapsedTimeLogger;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Returns folders whose Name is one of the given names, read lazily, so nothing is queried
        /// until the result is enumerated.
        /// </summary>
        [NotNull]
        public IEnumerable<SourceFolder> ListFolders([NotNull] string[] names, CancellationToken cancellationToken)
        {
            // Checked before the connection is opened, so a token that is already cancelled stops
            // the work before any database access.
            cancellationToken.ThrowIfCancellationRequested();
            using var disposable = LogElapsedTime(nameof(ListFolders));
            using var connection = OpenSqlConnection(cancellationToken);
            // Each name goes through QuotedForSql before being comma-joined into the IN list, so a
            // name is sent as a quoted value rather than as raw SQL text.
            var query = @"
SELECT
    [Guid]
    ,[Name]
    ,[IsBlacklisted]
    ,[BackupGuid]
FROM
    [Folders]
WHERE
    [Name] IN (" + string.Join(",", names.Select(name => name.QuotedForSql())) + ") ";

            foreach (var record in connection.EnumerateSql(query))
            {
                // Checked on every record, so cancellation stops a long result part way through,
                // and the using blocks then close the connection.
                cancellationToken.ThrowIfCancellationRequested();
                yield return new SourceFolder(
                    (int)record[0],
                    FromDbNullableString(record[1]),
                    (int)record[2],
                    FromDbNullableString(record[3]));
            }
        }
        /// <summary>
        /// Returns groups whose GroupId is in the given ids, read lazily in the same way as
        /// ListFolders.
        /// </summary>
        [NotNull]
        public IEnumerable<SourceGroup> ListGroups([NotNull] int[] groupIds, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var disposable = LogElapsedTime(nameof(ListGroups));
            using var connection = OpenSqlConnection(cancellationToken);

            // The ids are integers and are joined without quoting; for example, ids {3, 7} give
            // "g.GroupId IN (3,7)".
            var query = @"
SELECT                      
    g.Guid
    ,g.UserId
    ,g.Name
    ,g.Label
    ,g.Color
    ,g.LastUpdated
    ,g.Priority_
    ,g.IdleGap
    ,g.ApprovalInterval
    ,g.GroupUsage
    ,g.IsTag
FROM
    [Groups] g
WHERE
    g.GroupId IN (" + string.Join(",", groupIds) + ") ";

            foreach (var record in connection.EnumerateSql(query))
            {
                cancellationToken.ThrowIfCancellationRequested();
                yield return new SourceGroup(
                   (int)record[0],
                   FromDbNullableString(record[1]),
                   (int)record[2],
                   (byte[])record[3],
                   (byte[])record[4],
                   (int?)record[5],
                   FromDbNullableString(record[6]),
                   FromDbNullableString(record[7]),
                   (bool)record[8],
                   (bool)record[9]);
            }
        }

        /// <summary>
        /// Same columns and record mapping as the id-based overload, but the groups are matched on
        /// Name.
        /// </summary>
        [NotNull]
        public IEnumerable<SourceGroup> ListGroups([NotNull] string[] groupNames, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var disposable = LogElapsedTime(nameof(ListGroups));
            using var connection = OpenSqlConnection(cancellationToken);

            // Names are quoted one by one with QuotedForSql before being joined, as in
            // ListFolders.
            var query = @"
SELECT                      
    g.Guid
    ,g.UserId
    ,g.Name
    ,g.Label
    ,g.Color
    ,g.LastUpdated
    ,g.Priority_
    ,g.IdleGap
    ,g.ApprovalInterval
    ,g.GroupUsage
    ,g.IsTag
FROM
    [Groups] g
WHERE
    g.Name IN (" + string.Join(",", groupNames.Select(groupName => groupName.QuotedForSql())) + ") ";

            foreach (var record in connection.EnumerateSql(query))
            {
                // As in the other readers, cancellation is checked before each group is built.
                cancellationToken.ThrowIfCancellationRequested();
                yield return new SourceGroup(
                   (int)record[0],
                   FromDbNullableString(record[1]),
                   (int)record[2],
                   (byte[])record[3],
                   (byte[])record[4],
                   (int?)record[5],
                   FromDbNullableString(record[6]),
                   FromDbNullableString(record[7]),
                   (bool)record[8],
                   (bool)record[9]);
            }
        }
    }
}
