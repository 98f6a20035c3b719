/*
 * Streams tag source instance cache records from the source database, deserializing each row's
 * JSON and attaching the instance id read from a separate column.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Because this is an iterator, the profiling scope and connection open only when
        /// enumeration starts, and they stay open until it finishes or the enumerator is disposed.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceCacheDocument> GetTagSourceInstanceCacheDocuments(CancellationToken cancelToken)
        {
            using (ProfileScope.BeginScope(ResourceLoader.LookupString(22003), null))
            using (var connection = OpenConnection(cancelToken))
            {
                // Cancellation is checked once, before the query runs, and not again for each row.
                cancelToken.ThrowIfCancellationRequested();
                var query = ResourceLoader.LookupString(21977);
                var result = CommandFactory.ReadRecords(connection, query, Array.Empty<KeyValuePair<string, object>>());
                foreach (var item in result)
                {
                    var json = (string) item[0];
                    var document = JsonConvert.DeserializeObject<SourceTagSourceInstanceCacheDocument>(json, JsonSettingsProvider.GetSettings());
                    // This is assigned after deserialization, so the column value replaces any id
                    // carried in the JSON.
                    document.TagSourceInstanceId = (int)ColumnReader.ReadInt64(item[1]);
                    yield return document;
                }
            }
        }
    }
}
