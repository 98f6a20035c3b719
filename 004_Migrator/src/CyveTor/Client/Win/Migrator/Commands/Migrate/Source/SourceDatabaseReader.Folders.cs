/*
 * Reads folder rows (id, name, view path, parent) from the SQL Server Compact source database and
 * yields them as SourceFolder objects, either every row or only rows with given ids. Both methods
 * are lazy iterators: each opens its own connection through SourceSQLHelper only when enumeration
 * starts, checks the cancellation token before opening and before each row, and disposes the
 * connection when enumeration finishes or the enumerator is disposed.
 */
using Oblatix.CyveTor.Common;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target;
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Threading;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceFolder> GetSourceFolders(CancellationToken cancellationToken, int pageSize)
        {
            // Because this is an iterator, the check runs on the first MoveNext, not when the
            // method is called.
            cancellationToken.ThrowIfCancellationRequested();
            using (var sourceConnection = SourceSQLHelper.OpenSqlCeConnection(this, cancellationToken))
            {
                foreach (var row in sourceConnection
                                    .ExecuteQuery(string.Format(@"Select h.Id,h.Name,h.ViewPath,h.Parent From Folder As h WITH(NOLOCK)", pageSize),
                                                  Array.Empty<KeyValuePair<string, object>>()))
                {
                    // A cancel stops the read between rows, and leaving the loop disposes the
                    // connection through the using block.
                    cancellationToken.ThrowIfCancellationRequested();
                    // Row values map by position in select order: Id, Name, ViewPath, Parent.
                    yield return new SourceFolder(
                                      SourceSQLHelper.ToInt32(row[0]),
                                      SourceSQLHelper.ToStr(row[1]),
                                      SourceSQLHelper.ToInt32(row[2]),
                                      SourceSQLHelper.ToStr(row[3])
                                      );
                }
            }
        }

        public IEnumerable<SourceFolder> GetSourceFoldersByIds(CancellationToken cancellationToken, params int[] folderIds)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (var sourceConnection = SourceSQLHelper.OpenSqlCeConnection(this, cancellationToken))
            {
                // The ids are joined into the statement text, so passing 3 and 7 produces "Where
                // h.Id In (3,7)".
                foreach (var row in sourceConnection
                                    .ExecuteQuery(@"Select h.Id,h.Name,h.ViewPath,h.Parent From Folder As h WITH(NOLOCK)
Where h.Id In (" + string.Join(",", folderIds) + ")",
                                                  Array.Empty<KeyValuePair<string, object>>()))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return new SourceFolder(
                                      SourceSQLHelper.ToInt32(row[0]),
                                      SourceSQLHelper.ToStr(row[1]),
                                      SourceSQLHelper.ToInt32(row[2]),
                                      SourceSQLHelper.ToStr(row[3])
                                      );
                }
            }
        }
    }
}
