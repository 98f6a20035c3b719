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
        /// Rows stream lazily; enumerating twice opens the database and runs the query twice.
        /// </summary>
        public IEnumerable<SourceServer> GetServers(CancellationToken cancelToken)
        {
            using (CommandBuilder.BeginScope(ResourceLoader.LookupString(21628), null))
            using (var connection = OpenConnection(cancelToken))
            {
                // Nothing runs until enumeration starts, so cancellation is checked here after
                // opening rather than when the method is called.
                cancelToken.ThrowIfCancellationRequested();
                var query = ResourceLoader.LookupString(21588);
                var result = CommandFactory.ReadRecords(connection, query, Array.Empty<KeyValuePair<string, object>>());
                // Cancellation is not rechecked per row; once reading starts, every remaining row
                // is yielded.
                foreach (var item in result)
                {
                    // Each row is yielded while the reader and connection stay open, so they are
                    // disposed only when the caller finishes or abandons the enumeration.
                    yield return new SourceServer
                    {
                        ServerId = ColumnReader.ReadInt64(item[0]),
                        ServerUrl = NullableColumnReader.ReadString(item[1], null),
                        UserName = NullableColumnReader.ReadString(item[2], null),
                        Password = NullableColumnReader.ReadString(item[3], null),
                        EditServerTagsAllowed = DurationReader.Read(item[4]),
                        ApproveTagSource = (ApproveServerTagsType) ColumnReader.ReadInt64(item[5])
                    };
                }
            }
        }

        public IEnumerable<SourceTagSourceInstanceCacheDocument> GetTagSourceInstanceCacheDocuments(CancellationToken cancelToken)
        {
            using (CommandBuilder.BeginScope(ResourceLoader.LookupString(22003), null))
            using (var connection = OpenConnection(cancelToken))
            {
                cancelToken.ThrowIfCancellationRequested();
                var query = ResourceLoader.LookupString(21977);
                var result = CommandFactory.ReadRecords(connection, query, Array.Empty<KeyValuePair<string, object>>());
                foreach (var item in result)
                {
                    // A null JSON column would give a null document, and setting its id would then
                    // throw.
                    var json = (string) item[0];
                    var document = JsonConvert.DeserializeObject<SourceTagSourceInstanceCacheDocument>(json, JsonSettingsProvider.GetSettings());
                    // The instance id comes from its own column and overwrites whatever the JSON
                    // held for it.
                    document.TagSourceInstanceId = ColumnReader.ReadInt64(item[1]);
                    yield return document;
                }
            }
        }
    }
}
